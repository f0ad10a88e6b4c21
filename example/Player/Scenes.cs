// The host's part: builds each scene that the scripts load, from blank placeholders named after the fields
// they fill (Unity's scenes are not in the project). A field left empty gets a plain object: an image for a
// GameObject, or the Text, Scrollbar, Sprite or AudioMixer that its type asks for.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// Returns false for a name not listed, and Engine.LoadScene then reports that the scene cannot
	/// be built. LoadScene has already cleared the old roots, so the objects made here form the new
	/// scene. It runs every script's Awake only after this returns, so every field is filled by the
	/// time any script sees it.
	/// </summary>
	public static bool Build(string name)
	{
		switch (name)
		{
			case "ads":
				Script<ads>(Obj("ads"));
				return true;
			case "Menu":
				Script<MenuScript>(Obj("MenuScript"), ("tunename", Labeled("tunename")));
				return true;
			case "SongSelector":
				Script<SongSelectorScript>(Obj("SongSelectorScript"), ("songButton", SongButton()), ("songs", Obj("songs")), ("tunename", Tagged(Labeled("tunename"), "tunename")));
				return true;
			case "Community":
				var community = Script<CommunityScript>(Obj("CommunityScript"), ("songButton", SongButton()), ("songs", Obj("songs")), ("btnDelete", Tagged(Obj("btnDelete", typeof(Image)), "delbtn")));
				// These four labels were made by Script as placeholders named after their fields,
				// so each is tagged with its field name. ratedBy's tag is then replaced with the
				// lower-case "ratedby".
				foreach (var text in new[] { community.tunename, community.contributer, community.rating, community.ratedBy })
					text.tag = text.name;
				community.ratedBy.tag = "ratedby";
				return true;
			case "HarpPro":
			case "HarpArcade":
				var gameManager = Tagged(Obj("gameManager", typeof(AudioSource)), "gameManager");
				var gameOver = Obj("gameOver", typeof(Image));
				var harp = Harp(gameManager, gameOver);
				// The note and its children are built first and only then taken out of the scene
				// by Engine.Prefab, so TabsReader receives a whole tree to clone. Its Scrollbar
				// starts at size 1, which each clone keeps.
				var note = Obj("note", typeof(BoxCollider2D), typeof(NoteScript), typeof(Scrollbar));
				note.GetComponent<Scrollbar>().size = 1;
				Child(Child(note, "Mask"), "Bar", typeof(Image));
				Child(note, "Text", typeof(Text));
				// The harp's notePlaying object is handed on here, so TabsReader and HarpScript
				// refer to the same object rather than to two placeholders.
				Script<TabsReader>(gameManager, ("note", Engine.Prefab(note)), ("canvas", Obj("canvas")), ("song", Obj("song", typeof(Text))), ("notePlaying", harp.notePlaying), ("gameOver", gameOver));
				Script<NavigationScript>(Obj("NavigationScript"));
				Tagged(Obj("Main Camera", typeof(Camera)), "MainCamera");
				Script<ScreenAdjust>(Obj("ScreenAdjust"));
				var metronome = Obj("Metronome", typeof(AudioSource));
				// This field takes the Text component of the child, not a GameObject, because
				// Script sets whatever value is given as it stands.
				Script<Metronome>(metronome, ("note", Child(metronome, "Text", typeof(Text)).GetComponent<Text>()));
				return true;
			case "Taturial":
				var tutorialObject = Obj("gameManager", typeof(AudioSource));
				var window = Obj("gameoverwindow", typeof(Image));
				Harp(tutorialObject, window);
				Script<TutorialScript>(tutorialObject, ("gameoverwindow", window));
				Script<NavigationScript>(Obj("NavigationScript"));
				return true;
			case "TabEditor":
				// Ten prefabs, "tab1" to "tab10", each a labeled image kept out of the scene, plus
				// a tabsBoard that stays in it. ToArray turns the sequence into the params array
				// that Script expects.
				Script<TabEditorScript>(Obj("TabEditorScript"), Enumerable.Range(1, 10).Select(i => ("tab" + i, (object)Engine.Prefab(Labeled("tab" + i)))).Append(("tabsBoard", Obj("tabsBoard"))).ToArray());
				return true;
		}
		return false;
	}

	static HarpScript Harp(GameObject host, GameObject gameOverScreen)
	{
		return Script<HarpScript>(host, ("gameOverScreen", gameOverScreen), ("notePlaying", NotePlaying("notePlaying")), ("notePlaying2", Tagged(NotePlaying("notePlaying2"), "-2")), ("background", Obj("background", typeof(SpriteRenderer))));
	}

	static GameObject NotePlaying(string name)
	{
		var notePlaying = Labeled(name, typeof(Button), typeof(BoxCollider2D), typeof(notePlayingScript));
		// Engine.Triggers counts two boxes as touching when twice the gap between their centres is
		// less than the sum of their sizes. A note box of size 0 therefore reaches this one when
		// both its x and y lie within 50 of it (|dx| × 2 < 100 + 0).
		notePlaying.GetComponent<BoxCollider2D>().size = new Vector2(100, 100);
		return notePlaying;
	}

	static GameObject SongButton()
	{
		// Prefab takes only the root out of Engine.roots, but the Text child goes with it because
		// it hangs under that root.
		return Engine.Prefab(Labeled("songButton", typeof(songButtonScript)));
	}

	static GameObject Obj(string name, params Type[] components)
	{
		// The GameObject constructor adds the new object to Engine.roots, so every object made
		// here is in the scene until it is reparented or made a prefab.
		var gameObject = new GameObject(name);
		foreach (var type in components)
			gameObject.AddComponent(type);
		return gameObject;
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		var child = Obj(name, components);
		// SetParent moves the child from the roots into the parent's children and keeps its world
		// position.
		child.transform.SetParent(parent.transform);
		return child;
	}

	// A button or label: an image with a Text child.
	static GameObject Labeled(string name, params Type[] components)
	{
		// Image is put ahead of the requested types, so GetComponent<Image> on a labeled object
		// finds this one first.
		var gameObject = Obj(name, components.Prepend(typeof(Image)).ToArray());
		Child(gameObject, "Text", typeof(Text));
		return gameObject;
	}

	static GameObject Tagged(GameObject gameObject, string tag)
	{
		gameObject.tag = tag;
		return gameObject;
	}

	// Adds the script to the object and fills its public fields: those given, then placeholders for the rest.
	static T Script<T>(GameObject host, params (string field, object value)[] given) where T : MonoBehaviour, new()
	{
		var script = host.AddComponent<T>();
		// Only non-static public fields that are still null are filled, so a value set by a field
		// initializer is kept. Value-type fields box to a non-null value and are never touched.
		foreach (var field in typeof(T).GetFields().Where(f => !f.IsStatic && f.GetValue(script) == null))
		{
			// When no entry matches, FirstOrDefault gives a default tuple, so value is null and a
			// placeholder is tried instead.
			var value = given.FirstOrDefault(g => g.field == field.Name).value;
			if (value == null && field.FieldType == typeof(GameObject))
				value = Obj(field.Name, typeof(Image));
			else if (value == null && field.FieldType.IsSubclassOf(typeof(Component)))
				value = Obj(field.Name, field.FieldType).GetComponent(field.FieldType);
			else if (value == null && (field.FieldType == typeof(Sprite) || field.FieldType == typeof(AudioMixer)))
				value = Activator.CreateInstance(field.FieldType);
			// A Sprite, AudioMixer or component created here has no name, so it takes the field's
			// name, which the Player's show command then prints. A GameObject made by Obj already
			// has one.
			if (value is UnityEngine.Object named && named.name == null)
				named.name = field.Name;
			// Fields of any other type (a string, for example) get no placeholder and stay null.
			if (value != null)
				field.SetValue(script, value);
		}
		return script;
	}
}
