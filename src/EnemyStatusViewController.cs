/*
 * Writes an enemy's health into a label as HP:current/max.
 */
using UnityEngine;

public class EnemyStatusViewController : MonoBehaviour {

    public UILabel hp;

    public void InitStatus(Enemy enemy)
    {
        hp.text = "HP:" + enemy.health + "/" + enemy.maxHealth;
    }
}
