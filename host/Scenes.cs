// Scene stand-ins: the smallest code that builds what each scene holds (root objects with the components the game's
// scripts attach there, and the objects they look up). Everything else comes from the engine's placeholder rule.
using UnityEngine;

public static partial class Scenes
{
	public static void RegisterAll()
	{
		Engine.RegisterScene("scTitle", BuildTitle);
		RegisterMainMenu();
		RegisterCartoon();
		RegisterLevels();
		RegisterModes();
		RegisterEnding();
	}

	static partial void RegisterMainMenu();
	static partial void RegisterCartoon();
	static partial void RegisterLevels();
	static partial void RegisterModes();
	static partial void RegisterEnding();

	static T Root<T>(string name) where T : Component
	{
		return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
	}

	static GameObject Child(Component parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	static void BuildTitle()
	{
		TitleMgr title = Root<TitleMgr>("Canvas");
		title._shaderList = new ShaderVariantCollection[1];
		// 데이터 로딩이 끝나야 켜지는 터치 화면
		title._touchScreen = Child(title, "_touchScreen", false);
		title._InAppManagerPrefab = Engine.Prefab("InAppManager");
		title._InAppManagerPrefab.AddComponent<IAPListener>();
		// TitleMgr 가 읽는 Resources/Prefab/TutorialUI: 꺼진 채 (StartTutorial 이 켠다), 튜토리얼 애니메이션 하나
		GameObject tutorialUI = Engine.Prefab("Prefab/TutorialUI");
		tutorialUI.SetActive(false);
		tutorialUI.AddComponent<TutorialUI>()._tutorialAniPrefabList = new GameObject[1];
	}
}
