using UnityEngine;

/// <summary>
/// Destroys this command's GameObject; Unity defers destruction to the end of the frame, so
/// PlayNextCommand still runs.
/// </summary>
public class GBDestroyParent : GBBuff
{
    public override void InitParams(string paramJson)
    {
    }

    public override void PlayAction()
    {
        Destroy(gameObject);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
