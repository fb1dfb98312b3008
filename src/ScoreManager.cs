/*
 * Holds the score and rewrites UIResources.ScoreText on every change, because AddScore goes
 * through the same setter.
 */
using UnityEngine;

/// <summary>
/// Keeps the score and shows it in the score text.
/// </summary>
public class ScoreManager : MonoBehaviour
{
    private int _score;
    public int Score
    {
        get => _score;
        set
        {
            _score = value;
            // Setting Score to 0 therefore also resets the display; e.g. AddScore(20) on a score
            // of 30 shows "50".
            UIResources.instance.ScoreText.text = _score.ToString();
        }
    }

    private static ScoreManager _instance;
    public static ScoreManager instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<ScoreManager>();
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

    public void AddScore(int value)
    {
        Score += value;
    }
}
