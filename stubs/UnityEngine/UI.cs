// Stand-in for Unity's UI, scene manager and ad service: plain components that keep what the scripts set,
// for the host to show; the ad service is always ready and only reports that an ad was shown.
using UnityEngine;

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = "";
	}

	public class Image : Component
	{
		public Color color = Color.white;
		public Sprite sprite;
	}

	public struct ColorBlock
	{
		public Color normalColor;
	}

	public class Button : Component
	{
		public ColorBlock colors;
	}

	public class Scrollbar : Component
	{
		float value;

		public float size { get { return value; } set { this.value = System.Math.Clamp(value, 0, 1); } }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.LoadSceneAtFrameEnd(sceneName); }

		public static Scene GetActiveScene() { return new Scene { name = Engine.sceneName }; }
	}
}

namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static bool IsReady() { return true; }

		public static void Show() { Engine.Report("ad shown"); }
	}
}
