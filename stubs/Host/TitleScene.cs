// Stand-in for what the Unity player holds for the boot: the "TitleScreen" scene's objects (Loader, TitleScreen) and the Resources prefab that the boot loads (LoadingIndicatorUIRoot), wired as the scene and prefab files would wire them.
using System;
using System.Reflection;
using UnityEngine;

public static class TitleScene
{
	// Builds the title scene whenever "TitleScreen" is loaded, and answers Resources.Load for the boot's prefab.
	public static void Install()
	{
		FrameLoop.levelLoaded += OnLevelLoaded;
		FrameLoop.loadResource = LoadResource;
	}

	public static void Uninstall()
	{
		FrameLoop.levelLoaded -= OnLevelLoaded;
		FrameLoop.loadResource = null;
	}

	static void OnLevelLoaded(string level)
	{
		if (level == "TitleScreen")
		{
			new GameObject("Loader").AddComponent<Loader>();
			new GameObject("TitleScreen").AddComponent<TitleScreen>();
		}
	}

	static UnityEngine.Object LoadResource(string path, Type type)
	{
		return path == "LoadingIndicatorUIRoot" ? LoadingIndicatorPrefab() : null;
	}

	static GameObject LoadingIndicatorPrefab()
	{
		GameObject root = new GameObject("LoadingIndicatorUIRoot");
		root.SetActive(false);
		GameObject overlay = Child(root, "Overlay");
		GameObject tips = Child(root, "LoadingTips");
		Child(tips, "TipsText").AddComponent<UISysFontLabel>();
		GameObject blackOverlay = Child(root, "BlackOverlay");
		GameObject panel = Child(root, "Panel");
		GameObject overlayWhite = IndicatorContainer(root, "OverlayIndicatorWhite");
		GameObject overlayDark = IndicatorContainer(root, "OverlayIndicatorDark");
		GameObject simpleWhite = IndicatorContainer(root, "SimpleIndicatorWhite");
		GameObject simpleDark = IndicatorContainer(root, "SimpleIndicatorDark");

		LoadingIndicator indicator = root.AddComponent<LoadingIndicator>();
		Serialize(indicator, "overlayIndicatorWhite", overlayWhite);
		Serialize(indicator, "overlayIndicatorDark", overlayDark);
		Serialize(indicator, "simpleIndicatorWhite", simpleWhite);
		Serialize(indicator, "simpleIndicatorDark", simpleDark);
		Serialize(indicator, "hideObjsForWhiteBG", new GameObject[0]);
		Serialize(indicator, "overlayCollider", overlay.AddComponent<BoxCollider>());
		Serialize(indicator, "overlay", overlay);
		Serialize(indicator, "loadingTips", tips);
		Serialize(indicator, "overlayLabel", overlayWhite.transform.Find("LoadingIndicator/LoadingLabel").GetComponent<UISysFontLabel>());
		Serialize(indicator, "simpleLabel", simpleWhite.transform.Find("LoadingIndicator/LoadingLabel").GetComponent<UISysFontLabel>());
		Serialize(indicator, "overlayProgressBar", overlayWhite.transform.Find("LoadingIndicator/PivotIndicator/indicator_gauge").gameObject);
		Serialize(indicator, "simpleProgressBar", simpleWhite.transform.Find("LoadingIndicator/PivotIndicator/indicator_gauge").gameObject);
		indicator.blackOverlay = blackOverlay;
		indicator.parentPanel = panel;
		return root;
	}

	// A container of the indicator: LoadingIndicator/LoadingLabel and LoadingIndicator/PivotIndicator/indicator_gauge.
	static GameObject IndicatorContainer(GameObject parent, string name)
	{
		GameObject container = Child(parent, name);
		GameObject indicator = Child(container, "LoadingIndicator");
		Child(indicator, "LoadingLabel").AddComponent<UISysFontLabel>();
		Child(Child(indicator, "PivotIndicator"), "indicator_gauge");
		return container;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	// A [SerializeField] of the prefab, set as Unity's deserializer sets it.
	static void Serialize(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}
}
