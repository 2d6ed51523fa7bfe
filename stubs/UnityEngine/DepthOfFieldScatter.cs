// Stands in for Unity's engine, which can't run here: the depth-of-field image effect of its
// Standard Assets. Nothing is rendered; it only holds what it focuses on.
using UnityEngine;

public class DepthOfFieldScatter : MonoBehaviour {
    public Transform focalTransform;
}
