using UnityEngine;

/// <summary>
/// Sets the alpha of a renderer's colour: a sprite's tint, or the colour of any other renderer's material.
/// </summary>
public static class RendererExtensions
{
	public static void SetAlpha(this SpriteRenderer renderer, float alpha)
	{
		var color = renderer.color;
		color.a = alpha;
		renderer.color = color;
	}

	public static void SetAlpha(this Renderer renderer, float alpha)
	{
		var spriteRenderer = renderer as SpriteRenderer;
		if (spriteRenderer != null)
		{
			spriteRenderer.SetAlpha(alpha);
			return;
		}

		var material = renderer.material;
		if (material != null)
		{
			var color = material.color;
			color.a = alpha;
			material.color = color;
		}
	}
}
