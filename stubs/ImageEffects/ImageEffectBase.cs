// Stands in for the Standard Assets image effects base: keeps the shader and builds its material; nothing is drawn by this.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ImageEffectBase : MonoBehaviour
	{
		public Shader shader;

		private Material m_Material;

		/// <summary>
		/// Without a shader the effect has nothing to draw with, so it turns itself off.
		/// </summary>
		protected virtual void Start()
		{
			if (shader == null)
				enabled = false;
		}

		protected Material material
		{
			get
			{
				if (m_Material == null)
					m_Material = new Material(shader);
				return m_Material;
			}
		}

		protected virtual void OnDisable()
		{
			if (m_Material != null)
				DestroyImmediate(m_Material);
			m_Material = null;
		}
	}
}
