/*
 * Plain data classes that Json.NET writes as JSON: bin sizes with a price, 2D and 3D coordinates,
 * burr and sanding flags, milling settings, and a nesting request that bundles bins, part outlines
 * and nesting settings. Each JsonProperty attribute sets the key written for its property, so
 * renaming a C# property leaves the JSON unchanged. Coord2d and Coord3d can be built from a Rhino
 * Point by reading its Location, and Coord2d can also be shifted in place with Add and Sub. A
 * MillingConfig clone copies every value, but a NestingParts clone shares its lists and config
 * with the source.
 */
using Newtonsoft.Json;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace VelleNor.CAM.Models
{
	// ------------ Bin for consts --------------
	// jsonProperty属性をつけるとオブジェクトをjson化するときに、jsonPropertiyで使われた名前
	// に置き換えて、アンダーバーありのスネーク記法でjsonデータを作ってくれるっぽい。

	public class Bin
	{
		[JsonProperty("width")]
		public int width { get; set; }

		[JsonProperty("depth")]
		public int depth { get; set; }

		[JsonProperty("price")]
		public int price { get; set; }

		public Bin(int _width, int _depth, int _price)
		{
			width = _width;
			depth = _depth;
			price = _price;
		}
	}

	// ---------------- Coords ------------------
	public class Coord2d
	{
		[JsonProperty("x")]
		public double x { get; set; }

		[JsonProperty("y")]
		public double y { get; set; }

		/// <summary>
		/// Of the two constructors, this is the one Json.NET is told to use when it reads a Coord2d
		/// back from JSON.
		/// </summary>
		[JsonConstructor]
		public Coord2d(double _x, double _y)
		{
			x = _x;
			y = _y;
		}

		// 計算用

		public Coord2d(Point pt)
		{
			// Only X and Y of the point's Location are kept, and Z is dropped.
			x = pt.Location.X;
			y = pt.Location.Y;
		}

		/// <summary>
		/// Sub and Add change this instance in place and return nothing, so a Coord2d held in
		/// several lists moves everywhere it is referenced.
		/// </summary>
		public void Sub(double _x, double _y)
		{
			x -= _x;
			y -= _y;
		}

		public void Sub(Coord2d coord)
		{
			x -= coord.x;
			y -= coord.y;
		}

		public void Add(double _x, double _y)
		{
			x += _x;
			y += _y;
		}

		public void Add(Coord2d coord)
		{
			x += coord.x;
			y += coord.y;
		}

	}

	public class Coord3d
	{
		[JsonProperty("x")]
		public double x { get; set; }

		[JsonProperty("y")]
		public double y { get; set; }

		[JsonProperty("z")]
		public double z { get; set; }

		public Coord3d(double _x, double _y, double _z)
		{
			x = _x;
			y = _y;
			z = _z;
		}

		public Coord3d(Point pt)
		{
			x = pt.Location.X;
			y = pt.Location.Y;
			z = pt.Location.Z;
		}
	}

	// --------------------- Finish ------------------

	public class Finish
	{
		[JsonProperty("burr")]
		public bool burr { get; set; }

		[JsonProperty("sanding")]
		public bool sanding { get; set; }

		public  Finish(bool _burr, bool _sanding)
		{
			burr = _burr;
			sanding = _sanding;
		}
		
	}

	// ------------ MillingConfig -------------
	/// <summary>
	/// 切削条件の設定。
	/// </summary>
	public class MillingConfig : ICloneable
	{
		[JsonProperty("id")]
		public int id { get; set; }

		[JsonProperty("price")]
		public int price { get; set; }

		[JsonProperty("xy_speed")]
		public int xy_speed { get; set; }

		[JsonProperty("z_speed")]
		public int z_speed { get; set; }

		[JsonProperty("rotation_speed")]
		public int rotation_speed { get; set; }

		[JsonProperty("v_bit_path_height")]
		public int v_bit_path_height { get; set; }

		public MillingConfig(int _id, int _price, int _xy_speed, int _z_speed, int _rotation_speed, int _v_bit_path_height)
		{
			id = _id;
			price = _price;
			xy_speed = _xy_speed;
			z_speed = _z_speed;
			rotation_speed = _rotation_speed;
			v_bit_path_height = _v_bit_path_height;
		}

		/// <summary>
		/// All six int values are copied, so the new object shares nothing with the source; Clone
		/// below relies on this.
		/// </summary>
		public MillingConfig(MillingConfig millingConfig)
		{
			id = millingConfig.id;
			price = millingConfig.price;
			xy_speed = millingConfig.xy_speed;
			z_speed = millingConfig.z_speed;
			rotation_speed = millingConfig.rotation_speed;
			v_bit_path_height = millingConfig.v_bit_path_height;
		}

        public object Clone()
        {
			return new MillingConfig(this);
        }
    }

	// -------- NestingConfig -------------- 

	public class NestingConfig
	{
		[JsonProperty("generations")]
		public int generations { get; set; }

		/// <summary>
		/// The keys population, rotationSteps and rectpack differ from the property names, and the
		/// attribute key is the one written.
		/// </summary>
		[JsonProperty("population")]
		public int populations { get; set; }

		[JsonProperty("rotationSteps")]
		public int rotation_steps { get; set; }

		[JsonProperty("spacing")]
		public double spacing { get; set; }

		[JsonProperty("rectpack")]
		public int rectpacking { get; set; }

		public NestingConfig(int _generations, int _populations, int _rotation_steps, double _spacing, int _rectpacking)
		{
			generations = _generations;
			populations = _populations;
			rotation_steps = _rotation_steps;
			spacing = _spacing;
			rectpacking = _rectpacking;
		}
	}

	// -------------- Nesting Parts ------------------

	public class NestingPartItem
	{
		[JsonProperty("id")]
		public int id { get; set; }

		/// <summary>
		/// The constructor stores the list it is given rather than a copy, so the caller's later
		/// changes to that list show up here.
		/// </summary>
		[JsonProperty("points")]
		public List<Coord2d> points { get; set; }

		public NestingPartItem(int _id, List<Coord2d> _points)
		{
			id = _id;
			points = _points;
		}
	}

    public class NestingParts : ICloneable
    {
		[JsonProperty("bins")]
		public List<NestingBin> bins { get; set; }

		[JsonProperty("parts")]
		public List<NestingPartItem> parts { get; set; }

		[JsonProperty("config")]
		public NestingConfig nestingConfig { get; set; }

		public NestingParts(List<NestingBin> _bins, List<NestingPartItem> _parts, NestingConfig _nestingConfig)
        {
			nestingConfig = _nestingConfig;
			bins = _bins;
			parts = _parts;
        }

		/// <summary>
		/// Only references are copied, so the clone and the source share the same bins, parts and
		/// config objects, and editing a list through one shows in the other.
		/// </summary>
		public NestingParts(NestingParts nesting)
		{
			nestingConfig = nesting.nestingConfig;
			parts = nesting.parts;
			bins = nesting.bins;
        }

        public object Clone()
        {
			return new NestingParts(this);
        }
    }



	public class NestingBin
    {
		[JsonProperty("id")]
		public int id { get; set; }

		[JsonProperty("width")]
		public int width { get; set; }

		[JsonProperty("height")]
		public int height { get; set; }

		public NestingBin(int _id, int _width, int _height)
        {
			id = _id;
			width = _width;
			height = _height;
        }

    }

}
