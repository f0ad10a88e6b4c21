// The host's part of the Unity stand-in: starts the game at the scene "ads", runs its frames on the game clock
// and reads commands, one a line, until the input ends or the game quits. See README.md for the commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
	public static void Main()
	{
		Run(Console.In, Console.Out);
	}

	public static void Run(TextReader input, TextWriter output)
	{
		Engine.Reset(Scenes.Build, output);
		Engine.LoadScene("ads");
		Settle();
		string line;
		while (!Engine.quit && (line = input.ReadLine()) != null)
		{
			var words = line.Trim().Split(' ', 2);
			var rest = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "click":
					Click(rest.Split(' ', 2));
					break;
				case "select":
					var button = Engine.Behaviours(Engine.Scene()).OfType<songButtonScript>().FirstOrDefault(b => b.GetComponentInChildren<Text>().text.Trim() == rest);
					if (button == null)
						output.WriteLine("no song button " + rest);
					else
						button.SelectedTune();
					Settle();
					break;
				case "type":
					var field = rest.Split(' ', 2);
					var target = Engine.Scene().FirstOrDefault(g => g.name == field[0])?.GetComponentInChildren<Text>();
					if (target == null)
						output.WriteLine("no text field " + field[0]);
					else
						target.text = field.Length > 1 ? field[1] : "";
					break;
				case "key":
					Engine.KeyDown(Enum.Parse<KeyCode>(rest));
					Settle();
					break;
				case "wait":
					Engine.Run(double.Parse(rest, CultureInfo.InvariantCulture));
					break;
				case "mic":
					if (rest == "off")
						Sound.Hear(null, 1);
					else
						Hear(rest);
					break;
				case "show":
					Show(output);
					break;
				case "":
					break;
				default:
					output.WriteLine("unknown command " + words[0]);
					break;
			}
		}
		PlayerPrefs.Save();
	}

	// Frames until two in a row load no scene, so that a new scene's scripts have started and had a frame.
	static void Settle()
	{
		for (int i = 0, quiet = 0; quiet < 2 && i < 10; i++)
			quiet = Engine.Frame() ? 0 : quiet + 1;
	}

	// A button press: the public method of that name on the scene's scripts, with its argument as a string or an int.
	static void Click(string[] words)
	{
		var scripts = Engine.Behaviours(Engine.Scene());
		var found = scripts.Select(s => (script: s, method: s.GetType().GetMethod(words[0]))).FirstOrDefault(f => f.method != null);
		if (found.method == null)
		{
			Engine.output.WriteLine("no button " + words[0]);
			return;
		}
		var parameters = found.method.GetParameters();
		var args = parameters.Select(p => p.ParameterType == typeof(int) ? int.Parse(words[1]) : (object)words[1]).ToArray();
		try
		{
			found.method.Invoke(found.script, args);
		}
		catch (System.Reflection.TargetInvocationException e)
		{
			Console.Error.WriteLine(e.InnerException);
		}
		Settle();
	}

	// What the microphone hears from now on: a 16-bit PCM WAV file, its first channel.
	static void Hear(string path)
	{
		var wav = File.ReadAllBytes(path);
		int channels = 1, rate = 44100;
		for (int at = 12; at + 8 <= wav.Length; at += 8 + BitConverter.ToInt32(wav, at + 4))
		{
			var chunk = Encoding.ASCII.GetString(wav, at, 4);
			if (chunk == "fmt ")
			{
				channels = BitConverter.ToInt16(wav, at + 10);
				rate = BitConverter.ToInt32(wav, at + 12);
			}
			else if (chunk == "data")
			{
				int length = Math.Min(BitConverter.ToInt32(wav, at + 4), wav.Length - at - 8) / 2 / channels;
				Sound.Hear(Enumerable.Range(0, length).Select(i => BitConverter.ToInt16(wav, at + 8 + i * 2 * channels) / 32768f).ToArray(), rate);
				return;
			}
		}
		Engine.output.WriteLine("no sound in " + path);
	}

	// The screen: the scene's name, then each active object with what a person would see of it.
	static void Show(TextWriter output)
	{
		output.WriteLine("scene " + Engine.sceneName);
		foreach (var gameObject in Engine.Scene())
		{
			var line = new StringBuilder();
			for (var parent = gameObject.transform.parent; parent != null; parent = parent.parent)
				line.Append("  ");
			var position = gameObject.transform.position;
			line.Append(gameObject.name).Append(FormattableString.Invariant($" ({position.x:0.#}, {position.y:0.#})"));
			if (gameObject.tag != "Untagged")
				line.Append(" tag ").Append(gameObject.tag);
			var text = gameObject.GetComponent<Text>();
			if (text != null)
				line.Append(" \"").Append(text.text.Replace("\r\n", " ").Replace("\n", " ")).Append('"');
			var image = gameObject.GetComponent<Image>();
			if (image != null)
				line.Append(' ').Append(Name(image.color)).Append(image.sprite == null ? "" : " sprite " + image.sprite.name);
			var button = gameObject.GetComponent<Button>();
			if (button != null)
				line.Append(" button ").Append(Name(button.colors.normalColor));
			var sprite = gameObject.GetComponent<SpriteRenderer>();
			if (sprite?.sprite != null)
				line.Append(" sprite ").Append(sprite.sprite.name);
			var bar = gameObject.GetComponent<Scrollbar>();
			if (bar != null)
				line.Append(FormattableString.Invariant($" size {bar.size:0.00}"));
			var size = ((RectTransform)gameObject.transform).sizeDelta;
			if (size != default)
				line.Append(FormattableString.Invariant($" {size.x:0.#}x{size.y:0.#}"));
			output.WriteLine(line);
		}
	}

	static string Name(Color color)
	{
		if (color == Color.white) return "white";
		if (color == Color.grey) return "grey";
		return "#" + string.Concat(new[] { color.r, color.g, color.b }.Select(c => ((int)Math.Round(c * 255)).ToString("X2")));
	}
}
