/*
 * A minigame window that lets the player pick another minigame. Start wires each button to
 * OnGameSelect, which creates the prefab whose entry name matches the button's _gameName and hides
 * the main panel. Update closes the selector once that created game has been destroyed. Awake and
 * Start do nothing outside play mode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MiniGameSelector : MiniGameBase
{
    [Serializable]
    public struct MinigameEntry
    {
        public string _name;
        public GameObject _game;
    }

    public List<MinigameEntry> _minigames;
    public List<MiniGameSelectorButton> _buttons;
    public GameObject _mainPanel;

    private GameObject _currentGame;
    private bool _isGameStarted;

    protected override void Awake()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        base.Awake();
    }

    protected override void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        base.Start();

        foreach (MiniGameSelectorButton button in _buttons)
        {
            button.OnClick += OnGameSelect;
        }
    }

    private void Update()
    {
        // Unity's null comparison is true after Destroy, so the selector closes itself once the
        // game it started removes its object.
        if (_isGameStarted && !_endingGame && _currentGame == null)
        {
            HideWindow();
        }
    }

    private void OnGameSelect(MiniGameSelectorButton button)
    {
        // Clicks are ignored while a created game still exists.
        if (_currentGame != null)
        {
            return;
        }

        FC.Debug.LogError("Game selected: " + button._gameName);

        foreach (MinigameEntry entry in _minigames)
        {
            if (entry._name == button._gameName)
            {
                StartGame(entry._game);
            }
        }
    }

    private void StartGame(GameObject game)
    {
        _currentGame = Instantiate(game);
        _isGameStarted = true;
        _mainPanel.SetActive(false);
    }
}
