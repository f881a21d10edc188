using FrimaEngine;
using UnityEngine;

public class MarkerGizmo : UnityBehaviour
{
	/// <summary>
	/// Unity calls this in the editor to draw gizmos. Each enabled axis gets one line centred on
	/// the object's position and running m_LineSize units each way, so the default of 10 draws a
	/// 20-unit line.
	/// </summary>
	public void OnDrawGizmos()
	{
		// Sets the stored colour's alpha to 1 before drawing, so the lines draw opaque even when
		// the inspector colour has zero alpha.
		this.m_LineColor.a = 1f;
		Gizmos.color = this.m_LineColor;
		if (this.m_DrawYAxis)
		{
			Gizmos.DrawLine(new Vector3(base.transform.position.x, base.transform.position.y - (float)this.m_LineSize, base.transform.position.z), new Vector3(base.transform.position.x, base.transform.position.y + (float)this.m_LineSize, base.transform.position.z));
		}
		if (this.m_DrawXAxis)
		{
			Gizmos.DrawLine(new Vector3(base.transform.position.x - (float)this.m_LineSize, base.transform.position.y, base.transform.position.z), new Vector3(base.transform.position.x + (float)this.m_LineSize, base.transform.position.y, base.transform.position.z));
		}
		if (this.m_DrawZAxis)
		{
			Gizmos.DrawLine(new Vector3(base.transform.position.x, base.transform.position.y, base.transform.position.z - (float)this.m_LineSize), new Vector3(base.transform.position.x, base.transform.position.y, base.transform.position.z + (float)this.m_LineSize));
		}
	}

	[SerializeField]
	private bool m_DrawXAxis;

	[SerializeField]
	private bool m_DrawYAxis;

	[SerializeField]
	private bool m_DrawZAxis;

	[SerializeField]
	private Color m_LineColor;

	/// <summary>
	/// Half-length of each line, in whole world units.
	/// </summary>
	[SerializeField]
	private int m_LineSize = 10;
}
