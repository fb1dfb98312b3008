/*
 * Runs the wave loop: a persistent singleton spawns enemies under Config.instance.EnemySpawnPos at
 * a shrinking interval, removes enemies that leave the play area or linger, and starts the next
 * wave once the last one is gone. NextWave starts WaitForStartNextWave, which starts
 * SpawnWaveOfEnemies, which calls ChooseRandomEnemy and SpawnEnemy until the wave's quota is used
 * up. Spawning the quota's final enemy sets _lastEnemySpawned. Once _killLastEnemy is set, by
 * OutSideEnemy, SerchEnemies or the KillLastEnemy setter, Update waits for the spawn parent to
 * empty and calls ReadyForNextWave. Its coroutine clears leftover children and calls NextWave,
 * closing the loop.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set to 0 by SetStartWave and raised by NextWave before anything else, so the first wave
    /// played is wave 1.
    /// </summary>
    [field: SerializeField] public int CurrentWave { get; private set; }
    /// <summary>
    /// Enemies still to spawn in this wave; SpawnWaveOfEnemies runs until it reaches 0. NextWave
    /// leaves it alone for wave 1, so wave 1 spawns these 5. Later waves get CurrentWave * 5, so
    /// wave 3 spawns 15.
    /// </summary>
    private int _amountOfEnemiesInCurrentWave = 5;
    /// <summary>
    /// Seconds between spawns. SetStartWave sets it from Config, and each NextWave call lowers it.
    /// </summary>
    private float _enemySpawnInterval;
    private static GameManager _instance;
    /// <summary>
    /// Lazy fallback for callers that run before Awake: it finds the scene's GameManager and marks
    /// its object persistent.
    /// </summary>
    public static GameManager instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<GameManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    /// <summary>
    /// The first instance claims the singleton and survives scene loads. A later copy destroys its
    /// own GameObject.
    /// </summary>
    private void Awake()
    {
        if(_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else if(this != _instance)
        {
            Destroy(gameObject);
        }
        SetStartWave();
    }

    private void Start()
    {
        // Used only as the reference point for the distance test in SerchEnemies.
        _objectPool = GameObject.Find("ObjectPool");
    }

    /// <summary>
    /// Resets all wave state for a new run. The coroutines are stopped by name, which only reaches
    /// coroutines started with the string overload, as NextWave and WaitForStartNextWave do.
    /// </summary>
    public void SetStartWave()
    {
        _killLastEnemy = false;
        _lastEnemySpawned = false;
        // This runs before CurrentWave is zeroed, so it sees the wave the previous run reached. A
        // new background is picked only if that run got past wave 1.
        ChangeBackground();
        CurrentWave = 0; 
        _countNull = 0;
        _countEnemiesNull = 0;
        _amountOfEnemiesInCurrentWave = 5;
        _countEnemiesWave = _amountOfEnemiesInCurrentWave;
        _countEnemies = _amountOfEnemiesInCurrentWave;
        StopCoroutine(nameof(WaitForStartNextWave));
        StopCoroutine(nameof(SpawnWaveOfEnemies));
        _enemySpawnInterval = Config.instance.StartFrequencyOfEnemySpawn;
    }

    private int _currentBackground;
    private GameObject _objectPool;
    private int _countEnemies;
    /// <summary>
    /// Frames counted since the last enemy was removed (_countNull) and since it was spawned
    /// (_countEnemiesNull). Update compares them with fixed frame thresholds, so the real delay
    /// depends on frame rate.
    /// </summary>
    private int _countNull;
    private int _countEnemiesNull;
    private int _countEnemiesWave;
    private bool _lastEnemySpawned;

    /// <summary>
    /// Lowered by InputManager on each first touch kill.
    /// </summary>
    public int Enemies
    {
        get => _countEnemies;
        set => _countEnemies = value;
    }

    /// <summary>
    /// Write-only. InputManager sets it when the touched enemy was the wave's last, which moves
    /// Update into its wait-for-empty branch.
    /// </summary>
    public bool KillLastEnemy
    {
        set => _killLastEnemy = value;
    }

    public int countEnemiesNull
    {
        get => _countEnemiesNull;
        set => _countEnemiesNull = value;
    }

    public void ReadyForNextWave()
    {
        // Only starts the wait. The wave number changes later, when WaitForEndLastWave calls
        // NextWave.
        StartCoroutine(nameof(WaitForEndLastWave));
    }

    public void NextWave()
    {
        CurrentWave++;
        ComboManager.instance.ResetVariables();
        UIManager.instance.ChangeWaveNumber();
        UIManager.instance.ActivateWaveNumberTween();
        DecreaseEnemySpawnInterval();
        _countEnemiesNull = 0;
        _countNull = 0;
        _killLastEnemy = false;
        _lastEnemySpawned = false;
        // Wave 1 keeps the 5 set by SetStartWave. From wave 2 on, the count and both trackers are
        // rebuilt as CurrentWave * 5, for example 10 in wave 2.
        if(CurrentWave != 1)
        {
            _amountOfEnemiesInCurrentWave = CurrentWave * 5;
            _countEnemies = _amountOfEnemiesInCurrentWave;
            _countEnemiesWave = _amountOfEnemiesInCurrentWave;
        }
        StartCoroutine(nameof(WaitForStartNextWave));
    }

    private void ChangeBackground()
    {
        int backgroundSheetLenght = UIResources.instance.BackgoundTextures.Length;
        // With a single texture the reroll loop below could never pick a value different from the
        // current one, so it is skipped.
        if(backgroundSheetLenght > 1 && CurrentWave > 1)
        {
            int randomNumber;
            do
            {
                randomNumber = UnityEngine.Random.Range(0, backgroundSheetLenght);
            } while (randomNumber == _currentBackground);

            _currentBackground = randomNumber;
            UIManager.instance.ChangeBackgroundTexture(randomNumber);
        }
    }

    private IEnumerator WaitForEndLastWave()
    {
        // Keeps waiting while any enemy remains under the spawn parent or a combo animation is
        // still playing.
        while(Config.instance.EnemySpawnPos.transform.childCount != 0 || ComboManager.comboAnimation)
        {
            for (int i = 0; i < Config.instance.EnemySpawnPos.transform.childCount; i++)
            {
                
                try
                {
                    // A child is removed if its world y is about 11, or its local y is above -0.5
                    // or below -20. Children inside that band stay and keep the loop waiting.
                    if (
                        Mathf.Approximately(Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.transform.position.y, 11f)
                        || (Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.transform.localPosition.y > -0.5f
                   || Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.transform.localPosition.y < -20f))
                        {
                        // The look-at target goes first: recycling detaches the child, so GetChild(i)
                        // would then point at a different object or be out of range.
                        Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().LookAtGo.Recycle();
                        Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.Recycle();
                        // Recycling detaches the child, so the next child moves into index i.
                        // Stepping back makes the loop test it instead of skipping it.
                        i--;
                    }
                }
                catch (Exception)
                {
                    // An exception from a child lookup or recycle is logged, and the scan moves on
                    // instead of ending the coroutine.
                    Debug.Log("Got It");
                }
            }
            // Rechecks once per physics step. While timeScale is 0 no step runs, so the wait
            // pauses with the game.
            yield return new WaitForFixedUpdate();
        }
        NextWave();
    }

    private IEnumerator WaitForStartNextWave()
    {
        yield return new WaitForSeconds(Config.instance.WaitToStartNextWave);
        // WaitToStartNextWave uses scaled time, so a pause also holds back the next wave's first
        // spawn.
        StartCoroutine(nameof(SpawnWaveOfEnemies));
    }

    private IEnumerator SpawnWaveOfEnemies()
    {
        // One enemy per interval. The interval is read again each pass, but it only changes in
        // NextWave.
        while(_amountOfEnemiesInCurrentWave > 0)
        {
            ChooseRandomEnemy();
            yield return new WaitForSeconds(_enemySpawnInterval);
        }
    }

    private void ChooseRandomEnemy()
    {
        // Random.value lies in [0, 1]. After wave 7 the split is 10% fly, 5% centipede, 25% bugs
        // and 60% worms. In waves 5 to 7 it is 15% centipede and 25% bugs. In waves 3 and 4 it is
        // 40% bugs. Waves 1 and 2 spawn only worms.
        float randomEnemyType = UnityEngine.Random.value;
        if (randomEnemyType >= 0.9f && CurrentWave > 7)
        {
            SpawnEnemy(Config.instance.FlyPrefab);
        }
        else if (randomEnemyType >= 0.85f && CurrentWave > 4)
        {
            SpawnEnemy(Config.instance.CentipedePrefab);
        }
        else if (randomEnemyType >= 0.6 && CurrentWave > 2)
        {
            // Range with int bounds excludes the upper bound, so this gives 0 or 1: an even split
            // between the two bug prefabs.
            int randomBugNumber = UnityEngine.Random.Range(0, 2);
            switch (randomBugNumber)
            {
                case 0:
                    SpawnEnemy(Config.instance.OrangeBugPrefab);
                    break;
                case 1:
                    SpawnEnemy(Config.instance.GreenBugPrefab);
                    break;
            }
        }
        else
        {
            SpawnEnemy(Config.instance.WormPrefab);
        }
    }

    private void SpawnEnemy(GameObject enemyPrefab)
    {
        // The enemy that brings the count to zero is marked as the wave's last. Update uses
        // _lastEnemySpawned to watch for it.
        _amountOfEnemiesInCurrentWave--;
        if(_amountOfEnemiesInCurrentWave == 0)
        {
            enemyPrefab.Spawn(Config.instance.EnemySpawnPos.transform).GetComponent<EnemyBehaviour>().IsLastEnemyOfWave = true;
            _lastEnemySpawned = true;
        }
        else
        {
            enemyPrefab.Spawn(Config.instance.EnemySpawnPos.transform);
        }
    }

    public void RecycleAllEnemies()
    {
        // Recycles every pooled instance of each enemy, look-at and dead-sprite prefab. It then
        // walks the spawn parent's children, recycling them together with their look-at targets.
        Config.instance.FlyPrefab.RecycleAll();
        Config.instance.GreenBugPrefab.RecycleAll();
        Config.instance.OrangeBugPrefab.RecycleAll();
        Config.instance.WormPrefab.RecycleAll();
        Config.instance.CentipedePrefab.RecycleAll();
        Config.instance.LookAtGo.RecycleAll();
        Config.instance.GreenBugDeadPrefab.RecycleAll();
        Config.instance.OrangeBugDeadPrefab.RecycleAll();
        Config.instance.FlyDeadPrefab.RecycleAll();
        Config.instance.CentipedeDeadPrefab.RecycleAll();
        Config.instance.WormDeadPrefab.RecycleAll();
        for (int i = 0; i < Config.instance.EnemySpawnPos.transform.childCount; i++)
        {
            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().LookAtGo.Recycle();
            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.Recycle();
        }
    }

    private void DecreaseEnemySpawnInterval()
    {
        // Lowered by 0.1 per wave while it is above 0.4. With a start value of 1.0, wave 1 spawns
        // every 0.9 s, and by about wave 6 the interval stops falling near 0.4.
        if(_enemySpawnInterval > 0.4f)
        {
            _enemySpawnInterval -= 0.1f;
        }
        
    }
    /// <summary>
    /// Set once the wave's last enemy has left play, whether killed, out of bounds or removed by
    /// SerchEnemies. Update then waits for the spawn parent to empty.
    /// </summary>
    private bool _killLastEnemy = false;

    /// <summary>
    /// Removes enemies that leave the play area: local y above 1 or below -20, or local x outside
    /// -10 to 10. If the removed enemy is the wave's last, _killLastEnemy is set so the wave can
    /// end.
    /// </summary>
    private void OutSideEnemy()
    {
        if(Config.instance.EnemySpawnPos.transform.childCount != 0)
        {
            for (int i = 0; i < Config.instance.EnemySpawnPos.transform.childCount; i++)
            {
                try
                {
                    if (Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.transform.localPosition.y >1f
                    || Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.transform.localPosition.y < -20f)
                    {
                        if (!Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().IsLastEnemyOfWave)
                        {
                            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().LookAtGo.Recycle();
                            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.Recycle();
                        }
                        else
                        {
                            _killLastEnemy = true;
                            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().LookAtGo.Recycle();
                            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.Recycle();
                        }
                        // The child was detached, so the same index is tested again.
                        i--;
                    }
                    else if (Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.transform.localPosition.x > 10f
                    || Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.transform.localPosition.x < -10f)
                    {
                        if (!Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().IsLastEnemyOfWave)
                        {
                            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().LookAtGo.Recycle();
                            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.Recycle();
                        }
                        else
                        {
                            _killLastEnemy = true;
                            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().LookAtGo.Recycle();
                            Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.Recycle();
                        }
                        i--;
                    }
                }
                catch (Exception)
                {
                    Debug.Log("Got It");
                }
            }
        }
    }

    private void Update()
    {
        // Runs only while the game screen is shown and the game is not paused.
        if(UIStateManager.instance.CurrentState == UIStateManager.UIStates.GameScreen && 
            GameStateManager.instance.CurrentState == GameStateManager.GameStates.Game)
        {
            OutSideEnemy();
            if (_killLastEnemy)
            {
                _countNull++;
                // After wave 3, every 51 frames spent waiting for the parent to empty, non-last
                // enemies far from the pool object are removed, so the wave does not stall on
                // them.
                if (_countNull > 50 && CurrentWave > 3)
                {
                    SerchEnemies(true);
                    _countNull = 0;
                }
                // Only an empty spawn parent ends the wave. _killLastEnemy is cleared so
                // ReadyForNextWave is called once.
                if (Config.instance.EnemySpawnPos.transform.childCount == 0)
                {
                    ReadyForNextWave();
                    _killLastEnemy = false;
                }
            }
            else if (_lastEnemySpawned)
            {
                _countEnemiesNull++;
                // After 350 frames without the last enemy being killed, SerchEnemies(false) is
                // tried each frame until it removes that enemy and resets this counter.
                if (_countEnemiesNull> 350)
                {
                    SerchEnemies(false);
                }
                
            }
        }
    }

    private void SerchEnemies(bool kill)
    {
        // Removes only enemies farther than 10 units from the ObjectPool object. Each one is
        // credited as a kill through ComboManager and ScoreManager.
        if (kill)
        {
            for (int i = 0; i < Config.instance.EnemySpawnPos.transform.childCount; i++)
            {
                if (!Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().IsLastEnemyOfWave 
                    && Vector3.Distance(_objectPool.transform.position, Config.instance.EnemySpawnPos.transform.GetChild(i).transform.position) > 10)
                {
                    ComboManager.instance.EnemyKilled();
                    ScoreManager.instance.AddScore(Config.instance.EnemySpawnPos.transform.GetChild(i).GetComponent<EnemyBehaviour>().ScoreValue);
                    Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().LookAtGo.Recycle();
                    Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.Recycle();
                    i--;
                }
            }
        }
        else
        {
            // Looks for the wave's last enemy. Removing it sets _killLastEnemy and clears the
            // spawned flag, so Update moves into its wait-for-empty branch.
            for (int i = 0; i < Config.instance.EnemySpawnPos.transform.childCount; i++)
            {
                if (Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().IsLastEnemyOfWave 
                    && Vector3.Distance(_objectPool.transform.position, Config.instance.EnemySpawnPos.transform.GetChild(i).transform.position) > 10)
                {
                    ComboManager.instance.EnemyKilled();
                    ScoreManager.instance.AddScore(Config.instance.EnemySpawnPos.transform.GetChild(i).GetComponent<EnemyBehaviour>().ScoreValue);
                    _killLastEnemy = true;
                    Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.GetComponent<EnemyBehaviour>().LookAtGo.Recycle();
                    Config.instance.EnemySpawnPos.transform.GetChild(i).gameObject.Recycle();
                    _lastEnemySpawned = false;
                    _countEnemiesNull = 0;
                    i--;
                }
            }
        }
    }
}
