/*
 * Calls the labyrinth's GenerateFog the parsed number of times. The default is once when
 * InitParams has not set a count, and zero or less generates nothing.
 */
using UnityEngine;

public class GBEnemyCreateRandomFog : GambitCommand
{
    private int numFogsToCreate = 1;

    public override void InitParams(string paramJson)
    {
        numFogsToCreate = int.Parse(paramJson);
    }

    public override void PlayAction()
    {
        for (int index = 0; index < numFogsToCreate; index++)
        {
            Labyrinth.GetInstance().GenerateFog();
        }

        PlayNextCommand();
    }
    
    public override void Log()
    {

    }
}
