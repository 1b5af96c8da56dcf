using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static class with useful routines for Hermite spline manipulation.
/// It can be used for computing interpolated points and their gradients (or tangents),
/// piecewise polyline approximations, lengths, triangulation, etc.
/// 
/// 
/// For more insight on Hermite splines, you may look at the following page from Wikipedia:
/// http://en.wikipedia.org/wiki/Cubic_Hermite_spline
/// </summary>
public static class Hermite {

	/// <summary>
	/// Returns the factors for each parameter of a Hermite spline curve segment,
	/// w.r.t. a single dimension.
	/// </summary>
	public static Vector4 Terms(float t) {
		float tt=t*t;
		float ttt=t*tt;
		float tttx2=ttt*2;
		float ttx3=tt*3;
		// Hermite basis weights for p0, v0, p1 and v1. At t=0 this is (1,0,0,0), and at t=1 it is
		// (0,0,1,0), so the curve passes through p0 and p1.
		return new Vector4(
			tttx2- ttx3 + 1,
			ttt - 2*tt + t,
			-tttx2 + ttx3,
			ttt - tt);
	}

	/// <summary>
	/// Returns the factors for the tangent (a.k.a. gradient) of a Hermite spline curve segment, in a single dimension.
	/// </summary>
	public static Vector2 GradTerms(float t) {
		float tt=t*t;
		// These are the derivatives of the basis terms for p0 and p1 divided by 6 (6t²-6t is the
		// derivative of the p0 term), and they are used as weights on v0 and v1. This is not the
		// true tangent of the curve from Terms.
		return new Vector2(
			3 * tt - 4 * t + 1,
			3 * tt - 2 * t);
	}

	public static float Eval(float p0, float v0, float p1, float v1, float t) {
		Vector4 terms = Terms(t);
		return terms.x * p0 + terms.y * v0 + terms.z * p1 + terms.w * v1;
	}

	public static float EvalGrad(float v0, float v1, float t) {
		Vector2 terms = GradTerms(t);
		return terms.x * v0 + terms.y * v1;
	}

	public static Vector2 Eval(Vector2 p0, Vector2 v0, Vector2 p1, Vector2 v1, float t) {
		Vector4 terms = Terms(t);
		return terms.x * p0 + terms.y * v0 + terms.z * p1 + terms.w * v1;
	}

	public static Vector2 EvalGrad(Vector2 v0, Vector2 v1, float t) {
		Vector2 terms = GradTerms(t);
		return terms.x * v0 + terms.y * v1;
	}

	public static Vector3 Eval(Vector3 p0, Vector3 v0, Vector3 p1, Vector3 v1, float t) {
		Vector4 terms = Terms(t);
		return terms.x * p0 + terms.y * v0 + terms.z * p1 + terms.w * v1;
	}

	public static Vector3 EvalGrad(Vector3 v0, Vector3 v1, float t) {
		Vector2 terms = GradTerms(t);
		return terms.x * v0 + terms.y * v1;
	}

	public static Vector4 Eval(Vector4 p0, Vector4 v0, Vector4 p1, Vector4 v1, float t) {
		Vector4 terms = Terms(t);
		return terms.x * p0 + terms.y * v0 + terms.z * p1 + terms.w * v1;
	}

	public static Vector4 EvalGrad(Vector4 v0, Vector4 v1, float t) {
		Vector2 terms = GradTerms(t);
		return terms.x * v0 + terms.y * v1;
	}

	public static float Length(Vector2 p0, Vector2 v0, Vector2 p1, Vector2 v1, int intervals) {
		// Sums the chord lengths of intervals straight pieces, which never exceeds the true arc
		// length and approaches it as intervals grows. Zero intervals gives delta = infinity and a
		// length of 0.
		float delta=1f/intervals;
		float totalDist=0;
		float t=0;
		Vector2 p=Eval(p0,v0,p1,v1,t);
		for (int i=0;i<intervals;i++) {
			float newT = t+delta;
			Vector2 newPos = Eval(p0, v0, p1, v1, newT);
			totalDist+=(newPos-p).magnitude;
			t = newT;
			p = newPos;
		}
		return totalDist;
	}

	public static void BuildPolyLine(Vector2 p0, Vector2 v0, Vector2 p1, Vector2 v1, int intervals, Vector2[] out_buffer, int out_offset) {
		float delta=1f/intervals;
		int j = out_offset;
		float t=0;
		// Writes intervals+1 points starting at out_offset; out_buffer must have that much room
		// past the offset.
		out_buffer[j++] = Eval(p0,v0,p1,v1,t);
		t+=delta;
		for (int i=0;i<intervals;i++) {
			out_buffer[j++]=Eval(p0,v0,p1,v1,t);
			t+=delta;
		}
	}

	public static Vector2[] BuildPolyLine(Vector2 p0, Vector2 v0, Vector2 p1, Vector2 v1, int intervals) {
		Vector2[] result = new Vector2[intervals+1];
		BuildPolyLine(p0,v0,p1,v1,intervals,result,0);
		return result;
	}

	/**
	 * Builds a list of points that form a PolyLine that interpolates the Hermite curve.
	 * @param points list with all points used for interpolation; consecutive
	 * points determines one segment of the Hermite curve. This argument can't be null.
	 * @param velocities tangent in each interpolation point;
	 * assumed to be the same size as the points array. This argument can't be null.
	 * @param intervals_per_segment number of intervals to interpolate each segment of the curve
	 * with a line (polyline). This argument can't smaller than one.
	 * */
	public static Vector2[] BuildPolyLine(Vector2[] points, Vector2[] velocities, int intervals_per_segment) {
		int num_segments=points.Length-1;
		float delta=1f/intervals_per_segment;
		Vector2[] result = new Vector2[num_segments*intervals_per_segment+1];
		int out_sweeper=0;
		// The start point is written once; each segment then writes from t=delta to t=1, so shared
		// end points are not duplicated. Output length is num_segments*intervals_per_segment+1,
		// e.g. 3 segments at 4 intervals give 13 points.
		result[out_sweeper++] = Eval(points[0],velocities[0],points[1],velocities[1],0);
		for (int i=0;i<num_segments;i++) {
			Vector2 p0 = points[i], v0 = velocities[i], p1 = points[i+1], v1 = velocities[i+1];
			float t = delta;
			for (int j=0;j<intervals_per_segment;j++) {
				result[out_sweeper++] = Eval(p0,v0,p1,v1,t);
				// t builds up by repeated float addition, so the last sample may land slightly off
				// 1.
				t+=delta;
			}
		}
		return result;
	}

	/// <summary>
	/// Computes a triangle strip that represents Hermite curve.
	/// It reuses lists of vertices, uvs, and indices. The lists are
	/// are created if they are null.
	/// </summary>
	/// <param name="points">points defining the Hermite curve</param>
	/// <param name="velocities">gradient for each point</param>
	/// <param name="intervals_per_segment">number of intervals per segment to produce polyline</param>
	/// <param name="radius">offset width of the triangle strip</param>
	/// <param name="z">z coordinate for the vertices in the strip</param>
	/// <param name="vertices">added 2D vertices defining the strip</param>
	/// <param name="indices">indices in the vertices array to represent triangles</param>
	/// <param name="uvs">2D texture coordinates for each vertex in the triangle strip</param>
	public static void Triangulate(Vector2[] points, Vector2[] velocities, int intervals_per_segment, float radius, float z, List<Vector3> vertices, List<Vector2> uvs, List<int> indices) {
		Vector2[] polyLine = BuildPolyLine(points,velocities,intervals_per_segment);
		// A list created here stays local and is not returned, so the caller must pass non-null
		// lists to get the mesh back.
		if (vertices==null) {
			vertices=new List<Vector3>();
		}
		if (uvs==null) {
			uvs=new List<Vector2>();
		}
		if (indices==null) {
			indices = new List<int>();
		}
		// Setting Capacity reserves room for this call's additions on top of what the caller's
		// lists already hold: two vertices and two uvs per polyline point.
		vertices.Capacity=vertices.Count+polyLine.Length*2;
		uvs.Capacity=uvs.Count+polyLine.Length*2;
		indices.Capacity=indices.Count+(polyLine.Length-1)*6;
		//handling the first couple
		{
			// The polyline needs at least two points, so points needs at least two entries and
			// intervals_per_segment at least one. Coincident first points give a zero direction
			// and a zero-width end.
			Vector2 u=(polyLine[1]-polyLine[0]).normalized;
			// Left-hand normal of the first chord: the chord direction rotated 90 degrees
			// counter-clockwise, so -up is the right side and +up is the left side.
			Vector2 up=new Vector2(-u.y,u.x);
			// Each row of six indices joins the two vertices about to be added with the two added
			// next, as triangles (a,a+1,a+2) and (a+2,a+1,a+3), both wound one way; the last pair
			// adds no indices, so the strip closes with no dangling references.
			indices.Add(vertices.Count);
			indices.Add(vertices.Count+1);
			indices.Add(vertices.Count+2);
			indices.Add(vertices.Count+2);
			indices.Add(vertices.Count+1);
			indices.Add(vertices.Count+3);
			vertices.Add((Vector3)(polyLine[0]-up*radius)+Vector3.forward*z);
			vertices.Add((Vector3)(polyLine[0]+up*radius)+Vector3.forward*z);
			// Vector3 turns into Vector2 implicitly here, dropping z; uv is (u, side), with side 0
			// on the -up edge and 1 on the +up edge.
			uvs.Add(new Vector3(0,0));
			uvs.Add(new Vector3(0,1));
			// U runs 0 to 1 along the strip by vertex pair, not by arc length. With 5 polyline
			// points, pair i gets u = i/4.
			float inv_count=1f/(polyLine.Length-1);
			for (int i=1;i<polyLine.Length-1;i++) {
				u=(polyLine[i+1]-polyLine[i]).normalized;
				Vector2 nup=new Vector2(-u.y,u.x);
				// The interior pair is offset along the average of the normals of the chords
				// before and after, so neighbouring quads share an edge. On a full reversal the
				// two normals cancel, and Unity's normalized gives zero, so both vertices fall on
				// the curve point.
				Vector2 v=(up+nup).normalized;
				indices.Add(vertices.Count);
				indices.Add(vertices.Count+1);
				indices.Add(vertices.Count+2);
				indices.Add(vertices.Count+2);
				indices.Add(vertices.Count+1);
				indices.Add(vertices.Count+3);
				vertices.Add((Vector3)(polyLine[i]-v*radius)+Vector3.forward*z);
				vertices.Add((Vector3)(polyLine[i]+v*radius)+Vector3.forward*z);
				uvs.Add(new Vector2(i*inv_count,0));
				uvs.Add(new Vector2(i*inv_count,1));
				up=nup;
			}
			vertices.Add((Vector3)(polyLine[polyLine.Length-1]-up*radius)+Vector3.forward*z);
			vertices.Add((Vector3)(polyLine[polyLine.Length-1]+up*radius)+Vector3.forward*z);
			uvs.Add(new Vector3(1,0));
			uvs.Add(new Vector3(1,1));
		}
	}

	/// <summary>
	/// Computes a "rectangle" strip that represents Hermite curve.
	/// It reuses lists of vertices, uvs, and indices. The lists are
	/// are created if they are null.
	/// 
	/// Unlike the Triangulate method, this method produces four indices per
	/// row in the triangle strip,
	/// instead of six, so the indices are duplicated for the rectangle faces,
	/// and don't need to be mapped as triangles,
	/// (thus, it only works if the rendering method is based on GL_QUADS).
	/// Each face of the rectangle share one edge.
	/// 
	/// The main advantage of Rectangulate is that it requires less indices
	/// to represent the strip, and there is no need to set the normals
	/// in the vertex array.
	/// </summary>
	/// <param name="points">points defining the Hermite curve</param>
	/// <param name="velocities">gradient for each point</param>
	/// <param name="intervals_per_segment">number of intervals per segment to produce polyline</param>
	/// <param name="radius">offset width of the triangle strip on each side of the polyline</param>
	/// <param name="z">z coordinate for the vertices in the strip</param>
	/// <param name="vertices">added 2D vertices defining the strip</param>
	/// <param name="indices">indices in the vertices array to represent triangles</param>
	/// <param name="uvs">2D texture coordinates for each vertex in the triangle strip</param>
	public static void Rectangulate(Vector2[] points, Vector2[] velocities, int intervals_per_segment, float radius, float z, List<Vector3> vertices, List<Vector2> uvs, List<int> indices) {
		Vector2[] polyLine = BuildPolyLine(points,velocities,intervals_per_segment);
		if (vertices==null) {
			vertices=new List<Vector3>();
		}
		if (uvs==null) {
			uvs=new List<Vector2>();
		}
		if (indices==null) {
			indices = new List<int>();
		}
		vertices.Capacity=vertices.Count+polyLine.Length*2;
		uvs.Capacity=uvs.Count+polyLine.Length*2;
		indices.Capacity=indices.Count+(polyLine.Length-1)*4;
		//handling the first couple
		{
			Vector2 u=(polyLine[1]-polyLine[0]).normalized;
			Vector2 up=new Vector2(-u.y,u.x);
			// Four indices per row name one quad, its corners in order round its edge: the current
			// pair, then the next pair reversed.
			indices.Add(vertices.Count);
			indices.Add(vertices.Count+1);
			indices.Add(vertices.Count+3);
			indices.Add(vertices.Count+2);
			vertices.Add((Vector3)(polyLine[0]-up*radius)+Vector3.forward*z);
			vertices.Add((Vector3)(polyLine[0]+up*radius)+Vector3.forward*z);
			uvs.Add(new Vector3(0,0));
			uvs.Add(new Vector3(0,1));
			float inv_count=1f/(polyLine.Length-1);
			for (int i=1;i<polyLine.Length-1;i++) {
				u=(polyLine[i+1]-polyLine[i]).normalized;
				Vector2 nup=new Vector2(-u.y,u.x);
				Vector2 v=(up+nup).normalized;
				indices.Add(vertices.Count);
				indices.Add(vertices.Count+1);
				indices.Add(vertices.Count+3);
				indices.Add(vertices.Count+2);
				vertices.Add((Vector3)(polyLine[i]-v*radius)+Vector3.forward*z);
				vertices.Add((Vector3)(polyLine[i]+v*radius)+Vector3.forward*z);
				uvs.Add(new Vector2(i*inv_count,0));
				uvs.Add(new Vector2(i*inv_count,1));
				up=nup;
			}
			vertices.Add((Vector3)(polyLine[polyLine.Length-1]-up*radius)+Vector3.forward*z);
			vertices.Add((Vector3)(polyLine[polyLine.Length-1]+up*radius)+Vector3.forward*z);
			uvs.Add(new Vector3(1,0));
			uvs.Add(new Vector3(1,1));
		}
	}
}
