// Stand-in for Unity Standard Assets image effects: ImageEffectBase (material from its shader), Bloom, BloomOptimized, Antialiasing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ImageEffectBase : MonoBehaviour
	{
		public Shader shader;
		private Material m_Material;

		protected Material material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = new Material(shader);
				}
				return m_Material;
			}
		}

		protected virtual void OnDisable()
		{
			if (m_Material)
			{
				DestroyImmediate(m_Material);
			}
			m_Material = null;
		}
	}

	public class Bloom : MonoBehaviour
	{
	}

	public class BloomOptimized : MonoBehaviour
	{
	}

	public class Antialiasing : MonoBehaviour
	{
	}
}
