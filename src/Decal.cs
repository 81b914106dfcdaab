/*
 * Each frame keeps this object under projectFor: it casts straight down against raycastMask and
 * sits 0.01 above the hit point, following the target on X and Z.
 */
using UnityEngine;

public class Decal : MonoBehaviour
{
	public GameObject projectFor;

	void Update ()
	{
		Ray ray = new Ray(projectFor.transform.position, Vector3.down);
		RaycastHit hit;

		const int raycastMask = 256;
		if (Physics.Raycast(ray, out hit, 200f, raycastMask))
		{
			float y = hit.point.y;
			y += 0.01f;
			transform.position = new Vector3(projectFor.transform.position.x, y, projectFor.transform.position.z);
		} 
		else // no ground found, ray just from above
		{
			// A cast starting at or below the surface can miss, so retry from one unit higher; if
			// that misses too, the position is left unchanged.
			ray = new Ray(projectFor.transform.position + new Vector3(0, 1, 0), Vector3.down);
			if (Physics.Raycast(ray, out hit, 200f, raycastMask))
			{
				float y = hit.point.y;
				y += 0.01f;
				transform.position = new Vector3(projectFor.transform.position.x, y, projectFor.transform.position.z);
			}
		}
	}
}
