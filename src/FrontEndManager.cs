/*
 * Shows one front-end screen at a time and keeps a history of the screens left behind. Start hides
 * every listed screen and shows the first one. loadScreen pushes the current index, activates the
 * requested screen and calls its OnEnter. PreviousScreen calls OnExit on the current screen, then
 * reactivates the last history entry and pops it.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class FrontEndManager : MonoSingleton<FrontEndManager> {
	//======================================== EXPOSED FIELDS
	public List<GameObject> frontEndScreens = new List<GameObject> ();

	//======================================== FIELDS
	int _currentScreen;
	List<BaseScreen> _baseScreens = new List<BaseScreen>();
	List<int> _screenHistory = new List<int>();

	//======================================== MONOBEHAVIOUR
	// Use this for initialization
	void Start () {
		foreach (GameObject screen in frontEndScreens)
		{
			screen.transform.position = Vector3.zero;
			NGUITools.SetActive(screen, false);
			// _baseScreens is indexed in step with frontEndScreens, so each screen object needs a
			// BaseScreen component for OnEnter and OnExit to reach it.
			_baseScreens.Add(screen.GetComponent<BaseScreen>());
		}
		_currentScreen = 0;
		// Screen 0 is active first; it has no history entry, so PreviousScreen there keeps it.
		NGUITools.SetActive(frontEndScreens[_currentScreen], true);

		// Patch issue between scene and game state
		MonoSingletonAuto<GameStateManager>.Instance.ShowLoadingScreen = true;
		Time.timeScale = 1;
	}
	
	public void StartGame(){
		MonoSingletonAuto<GameStateManager>.Instance.ChangeState(GameStateManager.State.GamePlay);
	}
	
	public void loadScreen(FrontEndState screen)
	{
		AddScreenToHistory();
		NGUITools.SetActive(frontEndScreens[_currentScreen], false);
		// The FrontEndState value is used directly as the list index, so the enum order must match
		// the order of frontEndScreens.
		_currentScreen = (int)screen;
		NGUITools.SetActive(frontEndScreens[_currentScreen], true);
		_baseScreens[_currentScreen].OnEnter();
	}
	
	public void PreviousScreen()
	{
		if (_screenHistory.Count == 0)
			return;
		_baseScreens[_currentScreen].OnExit();
		NGUITools.SetActive(_baseScreens[_currentScreen].gameObject, false);
		_currentScreen = GetLastScreen();
		if (_currentScreen != -1)
			NGUITools.SetActive(frontEndScreens[_currentScreen], true);
		PopScreenHistory();
	}

	private void AddScreenToHistory(){
		_screenHistory.Add(_currentScreen);
	}
	
	private void PopScreenHistory(){
		_screenHistory.RemoveAt(_screenHistory.Count-1);
	}
	
	private int GetLastScreen(){
		return _screenHistory[_screenHistory.Count-1];
	}
}
