using UnityEngine;

/// <summary>
/// The game's settings and prefabs, set in the scene.
/// </summary>
public class Config : MonoBehaviour
{
    public float StartFrequencyOfEnemySpawn = 1f;
    public float WaitToStartNextWave = 2f;
    /// <summary>Seconds after a kill within which the next kill still counts for the combo.</summary>
    public float ComboTime = 0.5f;
    /// <summary>Kills in a row that make a combo.</summary>
    public int ComboSize = 3;
    public GameObject EnemySpawnPos;
    public GameObject EnemyDeadSpritePos;
    public GameObject LookAtGo;
    public GameObject WormPrefab;
    public GameObject GreenBugPrefab;
    public GameObject OrangeBugPrefab;
    public GameObject CentipedePrefab;
    public GameObject FlyPrefab;
    public GameObject WormDeadPrefab;
    public GameObject GreenBugDeadPrefab;
    public GameObject OrangeBugDeadPrefab;
    public GameObject CentipedeDeadPrefab;
    public GameObject FlyDeadPrefab;

    private static Config _instance;
    public static Config instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<Config>();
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
}
