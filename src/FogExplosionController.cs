/*
 * Each frame, steps this object toward the player group's position by a fixed amount on x and on y
 * separately, and doubles the step while it is farther than the boost distance. An axis where both
 * positions are already equal gets no step.
 */
using UnityEngine;

public class FogExplosionController : MonoBehaviour {
	const float kMovementSpeed = 0.005f;

	// Update is called once per frame
	void Update () {
        const float kCloseToPlayerTilesSpeedBoost = 22f;

		Vector3 playerPos = Player.GetInstance().mPlayerGroup.transform.position;
		Vector3 myPos = transform.position;
		float movementSpeed = kMovementSpeed;

        float mPlayerDistance = Vector3.Distance(playerPos, myPos);

        // Example: at distance 30 the step becomes 0.01 per axis; at 22 or less it stays 0.005.
        if (mPlayerDistance > kCloseToPlayerTilesSpeedBoost)
        {
            movementSpeed *= 2;
        }

		if(transform.position.x > playerPos.x)
		{
			myPos.x -= movementSpeed;
		}
		else if(transform.position.x < playerPos.x)
		{
			myPos.x += movementSpeed;
		}
		
		if(transform.position.y > playerPos.y)
		{
			myPos.y -= movementSpeed;
		}
		else if(transform.position.y < playerPos.y)
		{
			myPos.y += movementSpeed;
		}
		
		transform.position = myPos;
	}
}
