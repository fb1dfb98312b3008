using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An enemy that enters on the spawn line and crawls toward its look-at target below the screen.
/// Its collider sits on a child tagged "Enemy"; a flex enemy has one on each segment.
/// </summary>
public class EnemyBehaviour : MonoBehaviour
{
    public enum EnemyTypes
    {
        Worm,
        GreenBug,
        OrangeBug,
        Centipede,
        Fly
    }

    public EnemyTypes CurrentTypeOfEnemy;
    public int ScoreValue;
    public float Speed;
    public bool IsFlexEnemy;
    public List<GameObject> FlexEnemyObjects = new List<GameObject>();
    public bool IsLastEnemyOfWave { get; set; }
    public bool isDead;
    public GameObject LookAtGo { get; private set; }

    /// <summary>
    /// Runs on every spawn. The target is not put under EnemySpawnPos, whose children are all taken
    /// for enemies.
    /// </summary>
    private void OnEnable()
    {
        isDead = false;
        IsLastEnemyOfWave = false;
        transform.localPosition = new Vector3(Random.Range(-8f, 8f), 0, 0);
        LookAtGo = Config.instance.LookAtGo.Spawn(null);
        LookAtGo.transform.position = Config.instance.EnemySpawnPos.transform.position + new Vector3(Random.Range(-8f, 8f), Random.Range(-25f, -21f), 0);
    }

    private void Update()
    {
        transform.position = Vector3.MoveTowards(transform.position, LookAtGo.transform.position, Speed * Time.deltaTime);
    }
}
