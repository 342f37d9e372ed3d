/*
 * A component that destroys its own game object as soon as it starts.
 */
using UnityEngine;

namespace Cubemapper {
public class CubemapGenerator : MonoBehaviour {

	#region Built-In Methods
	void Start() {
		Destroy(gameObject);
	}
	#endregion
}
}
