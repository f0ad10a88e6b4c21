/*
 * Peak pairs an amplitude with its sample index, defaulting to 0 and -1. AmpComparer sorts peaks
 * from loudest to quietest, and IndexComparer sorts them by ascending index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
internal class Peak
{
    public float amplitude;
    public int index;

    public Peak()
    {
        amplitude = 0.0f;
        index = -1;
    }

    public Peak(float _amplitude, int _index)
    {
        amplitude = _amplitude;
        index = _index;
    }
}

internal class AmpComparer : IComparer<Peak>
{

    public int Compare(Peak a, Peak b)
    {
        // Negating the comparison puts the larger amplitude first.
        return -1 * a.amplitude.CompareTo(b.amplitude);
    }
}

internal class IndexComparer : IComparer<Peak>
{

    public int Compare(Peak a, Peak b)
    {
        return a.index.CompareTo(b.index);
    }
}
