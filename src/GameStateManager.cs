/*
 * Holds the game's pause state as a persistent singleton and applies it to Time.timeScale: 0 for
 * Pause and 1 for Game. Setting timeScale to 0 stops scaled waits and physics steps, which freezes
 * GameManager's spawn and wave coroutines.
 */
using System;
using UnityEngine;

public class GameStateManager : MonoBehaviour
{
    [field: SerializeField] public GameStates CurrentState { get; private set; }

    public enum GameStates
    {
        Pause,
        Game
    }
    private static GameStateManager _instance;
    public static GameStateManager instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<GameStateManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// CurrentState is assigned before the switch. An undefined enum value is therefore stored
    /// before the exception is thrown.
    /// </summary>
    public void ChangeState(GameStates state)
    {
        CurrentState = state;

        switch (state)
        {
            case GameStates.Pause:
                Time.timeScale = 0;
                break;
            case GameStates.Game:
                Time.timeScale = 1;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state));
        }
    }
}
