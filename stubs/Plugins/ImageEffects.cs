// Stand-ins for Unity's Pro image effects (Standard Assets): plain data holders, nothing is drawn.
using UnityEngine;

public class VortexEffect : MonoBehaviour
{
	public Vector2 radius = new Vector2(0.4f, 0.4f);
	public float angle = 50f;
	public Vector2 center = new Vector2(0.5f, 0.5f);
}

public class GlowEffect : MonoBehaviour
{
	public float glowIntensity = 1.5f;
	public int blurIterations = 3;
}
