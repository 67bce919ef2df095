/*
 * Samples 2D Perlin noise at scaled coordinates. Each seed shifts the sample point by 10000 per
 * unit, so different seeds read different regions.
 */
using UnityEngine;

public class PerlinNoiseLayer {
	string id = "";
	int seed;
	float scale_factor = 1;
	public PerlinNoiseLayer(string _id = "basic", float _scale_factor = 1, int _seed = 0) {
		id = _id;
		scale_factor = _scale_factor;
		seed = _seed;
	}
	public float Sample(float x, float y) {
		UnityEngine.Random.InitState(seed);
		return Mathf.PerlinNoise(x*scale_factor + seed * 10000, y*scale_factor + seed*10000);
	}
}
