/*
 * An empty component with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Cubemapper {
public class CubemapperGroupContainer : MonoBehaviour {
}
}
