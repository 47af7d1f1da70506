using UnityEngine;

namespace Ixretec.SystemCore {
	/// <summary>
	/// A center point and radius that describe a volume in 3D-space.
	/// </summary>
	public class Sphere {
		public readonly Vector3 Center = Vector3.zero;
		public readonly float Radius = 1;

		/// <summary>
		/// A center point and radius that define a volume in 3-D space.
		/// </summary>
		/// <param name="center">The 3D position of this sphere.</param>
		/// <param name="radius">The radius of this sphere.</param>
		public Sphere(Vector3 center, float radius) {
			Center = center;
			Radius = radius;
		}

		/// <summary>
		/// Performs a raycast calculation to see if a ray's origin and direction will ever impact this sphere object.
		/// </summary>
		/// <returns><c>true</c>, if ray has an intersection with this sphere; otherwise, <c>false</c>.</returns>
		/// <param name="ray">The ray to check against this sphere.</param>
		/// <param name="hitDistance">The distance (if any) between the point of origin of the ray and the first point where it will intersect.</param>
		public bool Raycast(Ray ray, out float hitDistance) {
			hitDistance = 0f;
			Vector3 centerToOrigin = ray.origin - Center;
			// Quadratic coefficients of |origin + t·dir - Center|² = r², so the direction need not
			// be normalised.
			float a = Vector3.Dot(ray.direction, ray.direction);
			float b = 2.0f * Vector3.Dot(centerToOrigin, ray.direction);
			float c = Vector3.Dot(centerToOrigin, centerToOrigin) - Radius * Radius;
			// A negative discriminant means the line misses the sphere.
			float discriminant = b * b - 4.0f * a * c;
			if(discriminant < 0.0f)
				return false;
			discriminant = Mathf.Sqrt(discriminant);
			// The nearer root is tried first; if it is behind the origin, the origin may be inside
			// the sphere, so the farther root is used.
			hitDistance = (-b - discriminant) / (2.0f * a);
			// hitDistance is measured in units of ray.direction, which are world distance only for
			// a unit-length direction.
			if(hitDistance < 0.0f)
				hitDistance = (-b + discriminant) / (2.0f * a);
			// False when both roots are negative, meaning the sphere lies entirely behind the ray.
			return hitDistance >= 0.0f;
		}
	}
}
