/*
 * Shader effects on every Renderer under the object. Setting effect applies it at once with the
 * colours and width set before it: SilhouetteDiffuse gives each material slot a copy of its
 * material on the silhouette shader, None puts the original materials back.
 */
using UnityEngine;

public class ObjectShaderFX : MonoBehaviour
{
	public enum EffectHandler
	{
		None,
		SilhouetteDiffuse
	}

	public Color mainColor = Color.white;
	public Color outlineColor = Color.black;
	public float outlineWidth = 0.006f;

	private EffectHandler _effect = EffectHandler.None;
	private Renderer[] _renderers;
	private Material[][] _originalMaterials;

	public EffectHandler effect
	{
		get { return _effect; }
		set
		{
			RestoreMaterials();
			_effect = value;
			if (_effect == EffectHandler.SilhouetteDiffuse)
			{
				SetSilhouetteDiffuse();
			}
		}
	}

	void SetSilhouetteDiffuse()
	{
		Shader shader = Shader.Find("Outlined/Silhouetted Diffuse");

		_renderers = GetComponentsInChildren<Renderer>();
		_originalMaterials = new Material[_renderers.Length][];

		for (int i = 0; i < _renderers.Length; i++)
		{
			Material[] original = _renderers[i].sharedMaterials;
			Material[] fx = new Material[original.Length];

			for (int m = 0; m < original.Length; m++)
			{
				// A copy keeps the original's texture and other properties on the new shader
				fx[m] = new Material(original[m]);
				fx[m].shader = shader;
				fx[m].SetColor("_Color", mainColor);
				fx[m].SetColor("_OutlineColor", outlineColor);
				fx[m].SetFloat("_Outline", outlineWidth);
			}

			_originalMaterials[i] = original;
			_renderers[i].sharedMaterials = fx;
		}
	}

	void RestoreMaterials()
	{
		if (_renderers == null) return;

		for (int i = 0; i < _renderers.Length; i++)
		{
			foreach (Material fx in _renderers[i].sharedMaterials)
			{
				Destroy(fx);
			}
			_renderers[i].sharedMaterials = _originalMaterials[i];
		}

		_renderers = null;
		_originalMaterials = null;
	}
}
