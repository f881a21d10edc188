/*
 * Spins its GameObject around the Z axis at an inspector-set speed that does not depend on frame
 * rate.
 */
using UnityEngine;

public class LoadingRotation : MonoBehaviour
{
	[SerializeField]
    private float m_RotationSpeed;


    private void Update()
    {
		this.gameObject.transform.Rotate (0, 0, m_RotationSpeed * Time.deltaTime);
    }
}
