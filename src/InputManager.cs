/*
 * Turns input into game actions. Each frame, every touch that has just begun is tested against all
 * 2D colliders at its world point. Hits on live enemies go to HandleTouchOnEnemy, which credits
 * the kill, shows a dead sprite, plays a sound, updates score and counts, and recycles the enemy.
 * The Escape key is routed by the current UI state: on the menu and pause screens it opens or
 * closes the question dialog, and it leads elsewhere on the other screens.
 */
using System;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    private void Update()
    {
        if(Input.touchCount > 0)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    // A zero direction makes RaycastAll a point query. It returns every collider
                    // under the touch, so overlapping enemies can all be hit by one tap.
                    var hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(touch.position), Vector2.zero);
                    foreach (RaycastHit2D hit in hits)
                    {
                        // The parent must carry EnemyBehaviour because the collider sits on a
                        // child object. Touches during pause and hits on an enemy already dead are
                        // ignored here.
                        if(hit.collider.tag == "Enemy" && GameStateManager.instance.CurrentState != GameStateManager.GameStates.Pause &&
                            hit.collider.transform.parent.GetComponent<EnemyBehaviour>() != null &&
                            !hit.collider.transform.parent.GetComponent<EnemyBehaviour>().isDead)
                        {
                            HandleTouchOnEnemy(hit);
                        }
                    }
                }
            }
        }
        // Escape behaviour depends on the UI state. Any state not listed here throws.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            switch (UIStateManager.instance.CurrentState)
            {
                case UIStateManager.UIStates.MainMenu:
                    // The question dialog's active flag decides whether Escape closes it or opens
                    // it.
                    if (UIResources.instance.QuastionBackground.activeSelf)
                    {
                        UIManager.instance.CloseDialog();
                    }
                    else
                    {
                        UIManager.instance.OpenDialog();
                    }
                    break;
                case UIStateManager.UIStates.GameScreen:
                    UIManager.instance.EscButtonPressed();
                    break;
                case UIStateManager.UIStates.PauseScreen:
                    if (UIResources.instance.QuastionBackground.activeSelf)
                    {
                        UIManager.instance.CloseDialog();
                    }
                    else
                    {
                        UIManager.instance.OpenDialog();
                    }
                    break;
                case UIStateManager.UIStates.DeadScreen:
                    UIManager.instance.GoToMainMenu();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    private void HandleTouchOnEnemy(RaycastHit2D hit)
    {
        // The count decrement below goes to the GameManager on the object named "MainApp". The
        // last-enemy flag goes through GameManager.instance.
        GameManager gameManager = GameObject.Find("MainApp").GetComponent<GameManager>();
        // Only the first kill lowers the GameManager enemy count. Update passes no hit on an enemy
        // already marked dead, so a touch over several of its colliders kills it once.
        if (!hit.collider.transform.parent.GetComponent<EnemyBehaviour>().isDead)
        {
            // Marking the enemy dead before anything else makes any later hit on it in this frame
            // fail the isDead check in Update.
            hit.collider.transform.parent.GetComponent<EnemyBehaviour>().isDead = true;
            if(hit.collider.gameObject.transform.parent.GetComponent<EnemyBehaviour>().IsLastEnemyOfWave)
            {
                // Tells GameManager that the wave's last enemy is gone, so Update starts waiting
                // for the spawn parent to empty.
                GameManager.instance.KillLastEnemy = true;
            }
            ComboManager.instance.EnemyKilled();
            SpawnEnemyDeadSprite(hit.collider.transform.gameObject);
            PlayEnemyDeadSound(hit.collider.transform.parent.GetComponent<EnemyBehaviour>().CurrentTypeOfEnemy);
            ScoreManager.instance.AddScore(hit.collider.transform.parent.GetComponent<EnemyBehaviour>().ScoreValue);
            gameManager.Enemies--;            
            RecycleEnemy(hit.collider.transform.parent.gameObject);
        }
        else
        {
            if (hit.collider.gameObject.transform.parent.GetComponent<EnemyBehaviour>().IsLastEnemyOfWave)
            {
                GameManager.instance.KillLastEnemy = true;
            }
            Debug.Log("dead");
            ComboManager.instance.EnemyKilled();
            SpawnEnemyDeadSprite(hit.collider.transform.gameObject);
            PlayEnemyDeadSound(hit.collider.transform.parent.GetComponent<EnemyBehaviour>().CurrentTypeOfEnemy);
            ScoreManager.instance.AddScore(hit.collider.transform.parent.GetComponent<EnemyBehaviour>().ScoreValue);
            RecycleEnemy(hit.collider.transform.parent.gameObject);
        }

    }

    private void RecycleEnemy(GameObject enemyGo)
    {
        // The enemy is held by reference, not by child index, so recycling it first does not
        // change which object LookAtGo is read from.
        enemyGo.Recycle();
        enemyGo.GetComponent<EnemyBehaviour>().LookAtGo.Recycle();
    }

    /// <summary>
    /// Receives the hit collider's object. The EnemyBehaviour sits on its parent.
    /// </summary>
    private void SpawnEnemyDeadSprite(GameObject enemy)
    {
        Vector3 pos;
        Quaternion rot = Quaternion.identity;
        if(enemy.transform.parent.GetComponent<EnemyBehaviour>().IsFlexEnemy)
        {
            var list = enemy.transform.parent.GetComponent<EnemyBehaviour>().FlexEnemyObjects;
            // Segmented enemies place the sprite at their middle segment: with 7 segments it uses
            // index 3, and with 6 segments also index 3. The position is a local position, while
            // the rotation is a world rotation.
            pos = list[list.Count/2].transform.localPosition;
            rot = list[list.Count / 2].transform.rotation;
        }
        else 
        {
            pos = enemy.transform.parent.localPosition;
            rot = enemy.transform.rotation;
        }
        // Each enemy type has its own dead-sprite prefab, spawned under EnemyDeadSpritePos. An
        // unknown type throws before anything is spawned.
        switch (enemy.transform.parent.GetComponent<EnemyBehaviour>().CurrentTypeOfEnemy)
        {
            case EnemyBehaviour.EnemyTypes.Worm:
                Config.instance.WormDeadPrefab.transform.Spawn(Config.instance.EnemyDeadSpritePos.transform, pos, rot);
                break;
            case EnemyBehaviour.EnemyTypes.GreenBug:
                Config.instance.GreenBugDeadPrefab.transform.Spawn(Config.instance.EnemyDeadSpritePos.transform, pos, rot);
                break;
            case EnemyBehaviour.EnemyTypes.OrangeBug:
                Config.instance.OrangeBugDeadPrefab.transform.Spawn(Config.instance.EnemyDeadSpritePos.transform, pos, rot);
                break;
            case EnemyBehaviour.EnemyTypes.Centipede:
                Config.instance.CentipedeDeadPrefab.transform.Spawn(Config.instance.EnemyDeadSpritePos.transform, pos, rot);
                break;
            case EnemyBehaviour.EnemyTypes.Fly:
                Config.instance.FlyDeadPrefab.transform.Spawn(Config.instance.EnemyDeadSpritePos.transform, pos, rot);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void PlayEnemyDeadSound(EnemyBehaviour.EnemyTypes enemyType)
    {
        // Both bugs and the fly share one sound. Worm and centipede each have their own.
        switch (enemyType)
        {
            case EnemyBehaviour.EnemyTypes.Worm:
                AudioController.Play("worm-smash");
                break;
            case EnemyBehaviour.EnemyTypes.GreenBug:
                AudioController.Play("bug-smash");
                break;
            case EnemyBehaviour.EnemyTypes.OrangeBug:
                AudioController.Play("bug-smash");
                break;
            case EnemyBehaviour.EnemyTypes.Centipede:
                AudioController.Play("centipede-smash");
                break;
            case EnemyBehaviour.EnemyTypes.Fly:
                AudioController.Play("bug-smash");
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(enemyType));
        }
    }

}
