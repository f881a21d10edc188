namespace com.garrarel.snowstorm.unity.component
{
	using System;
	using com.garrarel.entitysystem.attribute;
	using UnityEngine;
	
	/**
     * Data component that stores the informations of a position and a rotation in 3D space.
     */
    [Serializable]
	[DataComponent( alias = "com.garrarel.snowstorm.unity.component.DTransform")]
	public class DTransform {
	
		/// <summary>
		/// The three fields are stored as local values, mirroring Transform's local position,
		/// rotation and scale.
		/// </summary>
		public Vector3 localPosition;
		
		public Quaternion localRotation;
		
		public Vector3 localScale;

	}
}
