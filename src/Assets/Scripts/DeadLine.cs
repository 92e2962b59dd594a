/*
 * Ends the game with a false result whenever a doll that is not in the dropped state enters or
 * stays inside this object's 2D trigger.
 */
using UnityEngine;

public class DeadLine : MonoBehaviour {

    void OnTriggerEnter2D(Collider2D collision)
    {
        Doll doll = collision.gameObject.GetComponent<Doll>();
        if (doll != null && doll.CheckValid())
        {
            MonoSingleton<GameFrameWork>.Instance.EndGame(false);
        }
    }

    /// <summary>
    /// 碰撞体（2D）在接触另一个对象时被调用（使用2D物理引擎）。
    /// </summary>
    /// <param name="collision">碰撞详情</param>
    void OnTriggerStay2D(Collider2D collision)
    {
        // Checking on stay as well catches a doll that is still inside the trigger after it stops
        // being dropped.
        Doll doll = collision.gameObject.GetComponent<Doll>();
        if (doll != null && doll.CheckValid())
        {
            MonoSingleton<GameFrameWork>.Instance.EndGame(false);
        }
    }

}
