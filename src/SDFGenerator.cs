/*
 * Builds signed distance fields on a grid by growing outward from seed pixels. Callers either draw
 * shapes into a Buffer filled with UNDEFINED_OUTSIDE via ShapeAddLine, or convert a pixel mask
 * with GenerateSignedDistanceFieldFromPixelField. Either route ends in
 * GenerateSignedDistanceFieldFromSparseField, which copies the finite seed values and then expands
 * one ring of unvisited neighbours at a time. Each new pixel gets the smallest neighbour distance
 * plus step length, signed by its old value, until no pixels remain. Buffers index as [x, y] and
 * do no bounds clamping of their own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//port from python, taken from a c++
public static class SDFGenerator
{
	/// <summary>
	/// Sentinels for unknown distance: any magnitude at or above 99999 counts as undefined, and the
	/// sign records which side of the shape the pixel lies on.
	/// </summary>
	public const float UNDEFINED_OUTSIDE =  99999f;
	public const float UNDEFINED_INSIDE = -99999f;

	public class Buffer
	{
		public int m_width;
		public int m_height;
		public float[,] m_data;

		/// <summary>
		/// src_data is read row-major, so with w=4 the pixel (1, 2) comes from index 9.
		/// </summary>
		public Buffer ( int w, int h, float[] src_data )
		{
			m_width = w;
			m_height = h;
			m_data = new float[ w, h ];
			for ( int y=0; y<h; y++ )
			{
				for ( int x=0; x<w; x++ )
				{
					m_data[ x, y ] = src_data[ y*w+x ];
				}
			}
		}
		public Buffer ( int w, int h, float def_val )
		{
			m_width = w;
			m_height = h;
			m_data = new float[ w, h ];
			for ( int y=0; y<h; y++ )
			{
				for ( int x=0; x<w; x++ )
				{
					m_data[ x, y ] = def_val;
				}
			}
		}

		public float this[ int x, int y ]
		{
			get { return m_data[ x, y ]; }
			set { m_data[ x, y ] = value; }
		}
		/// <summary>
		/// Correlates the filter centred on (x, y); a 3x3 filter starts at -1, so samples run
		/// x-1..x+1. Callers must keep the whole window inside the buffer.
		/// </summary>
		public float GetFilterAt( Buffer filter, int x, int y )
		{
			int start_x	= -filter.m_width / 2;
			int start_y	= -filter.m_height / 2;
			
			float accum = 0f;
			for ( int filter_x=0; filter_x<filter.m_width; filter_x++ )
			{
				for ( int filter_y=0; filter_y<filter.m_height; filter_y++ )
				{
					int sample_x = filter_x + x + start_x;
					int sample_y = filter_y + y + start_y;
					accum += this[sample_x, sample_y] * filter[filter_x, filter_y];
				}
			}
			return accum;
		}
		/// <summary>
		/// Counts samples strictly above threshold in a centred window; a 3x3 window at (5, 5)
		/// looks at 4..6 on each axis.
		/// </summary>
		public int CountThresholdAt( int x, int y, int filter_width, int filter_height, float threshold )
		{
			int start_x	= -filter_width / 2;
			int start_y	= -filter_height / 2;
			
			int accum = 0;

			for ( int filter_y=0; filter_y<filter_height; filter_y++ )
			{
				for ( int filter_x=0; filter_x<filter_width; filter_x++ )
				{
					int sample_x = filter_x + x + start_x;
					int sample_y = filter_y + y + start_y;
					accum += ( this[sample_x, sample_y] > threshold ) ? 1 : 0;
				}
			}
			return accum;
		}
		/// <summary>
		/// Inverse of the array constructor: writes the grid out row-major.
		/// </summary>
		public float[] GetData()
		{
			float[] data = new float[ m_width * m_height ];
			for ( int y=0; y<m_height; y++ )
			{
				for ( int x=0; x<m_width; x++ )
				{
					data[ y * m_width + x ] = m_data[ x, y ];
				}
			}
			return data;
		}
	}
	/// <summary>
	/// Pixel position paired with the distance value computed for it.
	/// </summary>
	struct PixCoord
	{
		public int x;
		public int y;
		public float val;
		public PixCoord( int _x, int _y ) { x = _x; y = _y; val = 0f; }
		public PixCoord( int _x, int _y, float _val ) { x = _x; y = _y; val = _val; }
	}

	public static void GenerateSignedDistanceFieldFromPixelField( Buffer pixel_field, Buffer distance_field )
	{
		Buffer sparse_field = new Buffer ( pixel_field.m_width, pixel_field.m_height, UNDEFINED_OUTSIDE );
		BuildSparseFieldFromPixelField( pixel_field, sparse_field );
		GenerateSignedDistanceFieldFromSparseField( sparse_field, distance_field );
	}

	private static void BuildSparseFieldFromPixelField( Buffer src, Buffer dest )
	{
		// Pixels above 0 are inside. An inside pixel whose full 3x3 window is inside is interior
		// and gets UNDEFINED_INSIDE; one with any outside neighbour is an edge and gets 1 minus
		// its value, so a value of 1 gives distance 0.
		float threshold = 0f;

		// Skipping the one-pixel border keeps the 3x3 window in bounds; border pixels keep the
		// destination's initial value.
		int gutter	= 1;	//assumes the entire image is padded
		int start_x = gutter;
		int end_x   = src.m_width - gutter - 1;
		int start_y	= gutter;
		int end_y   = src.m_height - gutter - 1;

		for ( int x=start_x; x<=end_x; x++ )
		{
			for ( int y=start_y; y<=end_y; y++ )
			{
				if ( src[ x, y ] > threshold )
				{
					int num_neighbours = src.CountThresholdAt( x, y, 3, 3, threshold );
					if ( num_neighbours < 9 )
					{
						dest[ x, y ] = 1f - src[ x, y ];
					}
					else
					{
						dest[ x, y ] = UNDEFINED_INSIDE;
					}
				}
				else
				{
					dest[ x, y ] = UNDEFINED_OUTSIDE;
				}
			}
		}
	}

	public static void GenerateSignedDistanceFieldFromSparseField( Buffer sparse_field, Buffer distance_field )
	{
		// Ping-pong between the two lists
		List<PixCoord> [] processed_pix_lists = new List<PixCoord> [2];
		for ( int i=0; i<processed_pix_lists.Length; i++ )
		{
			processed_pix_lists[i] = new List<PixCoord>();
		}
		bool[,] processed = new bool[ sparse_field.m_width, sparse_field.m_height ];

		// Accumulate an SDF to a buffer with a suitable default value
		Buffer accum = new Buffer ( sparse_field.m_width, sparse_field.m_height, UNDEFINED_OUTSIDE );
		int src_list		= 1;
		int dest_list		= 0;
		BuildSparseFieldInitialEdges( sparse_field, accum, processed_pix_lists[dest_list], processed );

		// Each pass adds one ring of pixels around those already filled.
		for ( int num_its=0; num_its<10000; num_its++ )	//safety escape
		{
			src_list = 1 - src_list;
			dest_list = 1 - dest_list;
			processed_pix_lists[ dest_list ].Clear();

			// Iterate over all the processed pixels, processing their unprocessed neighbours
			Iterate( accum, processed_pix_lists[src_list], processed_pix_lists[dest_list], processed );

			// All the new cells generated this iteration are pushed back into the accumulator
			for ( int i=0; i<processed_pix_lists[dest_list].Count; i++ )
			{
				// Values are written only after the whole ring is computed, so pixels in the same
				// ring read each other as undefined sentinels and never as finished distances.
				PixCoord pix = processed_pix_lists[dest_list][i];
				accum[pix.x, pix.y] = pix.val;
			}

			// If no new cells are generated, the accumulator is done
			if ( processed_pix_lists[dest_list].Count == 0 )
			{
				break;
			}
		}

		// Copies every pixel, border included, so distance_field must be at least as large as the
		// sparse field.
		for ( int x=0; x<sparse_field.m_width; x++ )
		{
			for ( int y=0; y<sparse_field.m_height; y++ )
			{
				distance_field[x,y] = accum[x,y];
			}
		}
	}

	/// <summary>
	/// Seeds the growth by copying the interior of the sparse field and marking each finite value
	/// as processed. The outer border of accum keeps UNDEFINED_OUTSIDE and is reached later through
	/// its neighbours.
	/// </summary>
	private static void BuildSparseFieldInitialEdges( Buffer sparse_field, Buffer dest, List< PixCoord > dest_pix_list, bool[,] processed )
	{
		int gutter	= 1;	//assumes the entire image is padded
		int start_x = gutter;
		int end_x   = sparse_field.m_width - gutter - 1;
		int start_y	= gutter;
		int end_y   = sparse_field.m_height - gutter - 1;

		for ( int x=start_x; x<=end_x; x++ )
		{
			for ( int y=start_y; y<=end_y; y++ )
			{
				dest[ x, y ] = sparse_field[ x, y ];
				if ( ( dest[ x, y ] > UNDEFINED_INSIDE )&&( dest[ x, y ] < UNDEFINED_OUTSIDE ) )
				{
					dest_pix_list.Add( new PixCoord( x, y, dest[ x, y ] ) );
					processed[x,y] = true;
				}
			}
		}
	}

	/// <summary>
	/// Marking a neighbour processed as soon as it is computed stops a pixel that touches two ring
	/// pixels from being added twice.
	/// </summary>
	private static void Iterate( Buffer accum, List< PixCoord > src_pix_list, List< PixCoord > dest_pix_list, bool[,] processed )
	{
		foreach ( PixCoord pix in src_pix_list )
		{
			for ( int x=-1; x<=1; x++ )
			{
				int neighbour_x = pix.x + x;
				if ( ( neighbour_x < 0 )||( neighbour_x >= accum.m_width ) ) continue;
				for ( int y=-1; y<=1; y++ )
				{
					int neighbour_y = pix.y + y;
					if ( ( neighbour_y < 0 )||( neighbour_y >= accum.m_height ) ) continue;

					if ( !processed[ neighbour_x, neighbour_y ] )
					{
						float val = ProcessPixel( neighbour_x, neighbour_y, accum );
						processed[ neighbour_x, neighbour_y ] = true;
						dest_pix_list.Add( new PixCoord( neighbour_x, neighbour_y, val ) );
					}
				}
			}
		}
	}

	private static float ProcessPixel( int px, int py, Buffer src_buff )
	{
		// The pixel still holds its sentinel here, so outside pixels get positive distances and
		// interior ones negative.
		float sign = Mathf.Sign( src_buff[px,py] );

		float min_dist = UNDEFINED_OUTSIDE;
		for ( int x=-1; x<=1; x++ )
		{
			int neighbour_x = px + x;
			if ( ( neighbour_x < 0 )||( neighbour_x >= src_buff.m_width ) ) continue;

			for ( int y=-1; y<=1; y++ )
			{
				int neighbour_y = py + y;
				if ( ( neighbour_y < 0 )||( neighbour_y >= src_buff.m_height ) ) continue;

				if ( ( x==0 )&&( y==0 ) )
				{
					continue;
				}

				float val = src_buff[ neighbour_x, neighbour_y ];
				float abs_val = Mathf.Abs( val );

				if ( abs_val < UNDEFINED_OUTSIDE )
				{
					// A diagonal step adds the square root of 2: a neighbour at 0.3 diagonally
					// away gives 1.714, and the smallest such sum wins.
					float dist = abs_val + Mathf.Sqrt( x*x + y*y );//abs_val + distance
					min_dist = Mathf.Min( min_dist, dist );
				}
			}
		}

		if ( ( sign != 1f )&&( sign != -1f ) )
		{
			throw new Exception( "Pixel is not inside or outside" );
		}
		if ( min_dist >= UNDEFINED_OUTSIDE )
		{
			throw new Exception( "Pixel failed to find none-zero neighbor" );
		}
		return min_dist * sign;
	}

	/// <summary>
	/// Clamps an index into the valid column range; ClampYCoord does the same for rows.
	/// </summary>
	static int ClampXCoord( Buffer field, int x )
	{
		if ( x < 0 ) x = 0;
		if ( x >= field.m_width ) x = field.m_width-1;
		return x;
	}
	static int ClampYCoord( Buffer field, int y )
	{
		if ( y < 0 ) y = 0;
		if ( y >= field.m_height ) y = field.m_height-1;
		return y;
	}

	/// <summary>
	/// Lowers each pixel within a 20-pixel margin of the segment's bounding box to its distance
	/// from the segment, keeping the smaller value so several lines merge into one field.
	/// </summary>
	public static void ShapeAddLine( Buffer field, Vector2 start_pos, Vector2 end_pos )
	{
		Vector2 h = ( end_pos - start_pos ).normalized;
		float len = (end_pos - start_pos).magnitude;
		
		int x_min = ClampXCoord( field, Mathf.FloorToInt( Mathf.Min( start_pos.x, end_pos.x )) - 20 );
		int x_max = ClampXCoord( field, Mathf.CeilToInt ( Mathf.Max( start_pos.x, end_pos.x )) + 20 );
		int y_min = ClampYCoord( field, Mathf.FloorToInt( Mathf.Min( start_pos.y, end_pos.y )) - 20 );
		int y_max = ClampYCoord( field, Mathf.CeilToInt ( Mathf.Max( start_pos.y, end_pos.y )) + 20 );

		for ( int x=x_min; x<=x_max; x++ )
		{
			for ( int y=y_min; y<=y_max; y++ )
			{
				Vector2 pos = new Vector2( x, y );
				
				//find closest segment of line;
				float b = Mathf.Clamp(Vector2.Dot( pos-start_pos, h ),0f,len);
				Vector2 closest = start_pos + b*h;
				Vector2 delta = pos - closest;
				float dist = delta.magnitude;
				
				// Only positive cells are lowered; inside values at or below zero stay as they
				// are.
				if ( field[ x, y ] > 0 )
				{
					field[x,y] = Mathf.Min( field[x,y], dist );
				}
			}
		}
	}
}
