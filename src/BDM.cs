/*
 * Holds a tree of typed values (booleans, integers, floats, doubles, UTF-8 strings, string-keyed
 * objects and typed arrays) and converts it to and from a compact binary form. Values are built
 * with the static Value, Object and Array factories, or decoded by the Stream and byte[]
 * constructors, which both call the recursive Read. GetBytes and Save run the mirror-image Write.
 * Each instance keeps a type tag plus one payload field chosen by that tag, and the accessors
 * check the tag before casting. The mutators replace scalar and primitive-array payloads
 * wholesale, while object and nested-array children are held by reference.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

public class BDM
{
	//Define types
	public enum Type : int { Null = 0, False = 'F', True = 'T', Byte = 'b', Short = 's', Int = 'i', Long = 'l', Float = 'f', Double = 'd', String = 'S', Object = 'O', Array = 'A' };

	//Used to get the type used to represent a value
	public static Type TypeOf(object obj)
	{
		// Maps a CLR value to its tag. Null maps to Null. Booleans become True or False, so the
		// value lives in the tag with no payload. A BDM reports its own tag, and any other type,
		// such as char, decimal or uint, throws.
		if (obj == null) return Type.Null;
		if (obj is bool) return ((bool)obj) ? Type.True : Type.False;
		if (obj is byte) return Type.Byte;
		if (obj is short) return Type.Short;
		if (obj is int) return Type.Int;
		if (obj is long) return Type.Long;
		if (obj is float) return Type.Float;
		if (obj is double) return Type.Double;
		if (obj is string) return Type.String;
		if (obj is BDM) return (obj as BDM).type_;
		throw new Exception("Invalid object");
	}

	//Initializers
	private BDM() { }

	//Value initializers
	public static BDM Value(bool val) { return new BDM() { type_ = val ? Type.True : Type.False }; }
	/// <summary>
	/// Each factory stores the boxed value in obj_; the bool overload above stores nothing, since
	/// True and False carry the value in the tag.
	/// </summary>
	public static BDM Value(byte val) { return new BDM() { type_ = Type.Byte, obj_ = val }; }
	public static BDM Value(short val) { return new BDM() { type_ = Type.Short, obj_ = val }; }
	public static BDM Value(int val) { return new BDM() { type_ = Type.Int, obj_ = val }; }
	public static BDM Value(long val) { return new BDM() { type_ = Type.Long, obj_ = val }; }
	public static BDM Value(float val) { return new BDM() { type_ = Type.Float, obj_ = val }; }
	public static BDM Value(double val) { return new BDM() { type_ = Type.Double, obj_ = val }; }
	public static BDM Value(string val) { return new BDM() { type_ = Type.String, obj_ = val }; }
	/// <summary>
	/// Object data lives in object_ rather than obj_, so scalar accessors such as intVal throw for
	/// it.
	/// </summary>
	public static BDM Object() { return new BDM() { type_ = Type.Object, object_ = new Dictionary<string, BDM>() }; }
	/// <summary>
	/// Creates an empty array of the given element type. Primitive and string elements go into a
	/// zero-length CLR array in obj_, which Add and Insert later replace with larger copies. Object
	/// and Array elements go into the array_ list. False and True both get a bool[].
	/// </summary>
	public static BDM Array(Type type)
	{
		BDM tag = new BDM() { type_ = Type.Array, arrayType_ = type };
		switch (type)
		{
			case Type.False:
			case Type.True: tag.obj_ = new bool[] { }; break;
			case Type.Byte: tag.obj_ = new byte[] { }; break;
			case Type.Short: tag.obj_ = new short[] { }; break;
			case Type.Int: tag.obj_ = new int[] { }; break;
			case Type.Long: tag.obj_ = new long[] { }; break;
			case Type.Float: tag.obj_ = new float[] { }; break;
			case Type.Double: tag.obj_ = new double[] { }; break;
			case Type.String: tag.obj_ = new string[] { }; break;
			case Type.Array:
			case Type.Object: tag.array_ = new List<BDM>(); break;
		}
		return tag;
	}
	/// <summary>
	/// Wraps the caller's array itself, so later writes to it show through this value until Add,
	/// Insert or Remove swap in a new copy. Bool arrays are tagged False here.
	/// </summary>
	public static BDM Array(bool[] array) { return new BDM() { type_ = Type.Array, arrayType_ = Type.False, obj_ = array }; }
	public static BDM Array(byte[] array) { return new BDM() { type_ = Type.Array, arrayType_ = Type.Byte, obj_ = array }; }
	public static BDM Array(short[] array) { return new BDM() { type_ = Type.Array, arrayType_ = Type.Short, obj_ = array }; }
	public static BDM Array(int[] array) { return new BDM() { type_ = Type.Array, arrayType_ = Type.Int, obj_ = array }; }
	public static BDM Array(long[] array) { return new BDM() { type_ = Type.Array, arrayType_ = Type.Long, obj_ = array }; }
	public static BDM Array(float[] array) { return new BDM() { type_ = Type.Array, arrayType_ = Type.Float, obj_ = array }; }
	public static BDM Array(double[] array) { return new BDM() { type_ = Type.Array, arrayType_ = Type.Double, obj_ = array }; }
	public static BDM Array(string[] array) { return new BDM() { type_ = Type.Array, arrayType_ = Type.String, obj_ = array }; }

	//Base object properties and accessors
	private Type type_;
	public Type type { get { return type_; } }

	/// <summary>
	/// Element tag; only read when type_ is Array.
	/// </summary>
	private Type arrayType_;
	public Type arrayType { get { return arrayType_; } }

	/// <summary>
	/// Payload for scalars, strings and primitive or string arrays. It is read back with casts that
	/// must match type_ exactly: for example, an Int tag needs a boxed int, not a long.
	/// </summary>
	private object obj_;

	//Non primitive types
	private Dictionary<string, BDM> object_;
	/// <summary>
	/// Element list, set only when arrayType_ is Object or Array, so the array property is null for
	/// primitive arrays.
	/// </summary>
	private List<BDM> array_;
	public List<BDM> array { get { return array_; } }
	/// <summary>
	/// Counts keys for objects, elements for arrays and UTF-16 chars for strings; scalars and Null
	/// throw. Write uses this as the encoded element count.
	/// </summary>
	public int length
	{
		get
		{
			switch (type_)
			{
				case Type.Object: return object_.Count;
				case Type.Array:
					switch (arrayType_)
					{
						case Type.False:
						case Type.True: return ((bool[])obj_).Length;
						case Type.Byte: return ((byte[])obj_).Length;
						case Type.Short: return ((short[])obj_).Length;
						case Type.Int: return ((int[])obj_).Length;
						case Type.Long: return ((long[])obj_).Length;
						case Type.Float: return ((float[])obj_).Length;
						case Type.Double: return ((double[])obj_).Length;
						case Type.String: return ((string[])obj_).Length;

						case Type.Object:
						case Type.Array: return array_.Count;

						default: throw new Exception("Invalid array type: " + arrayType_);
					}

				case Type.String: return ((string)obj_).Length;

				default: throw new Exception("Invalid type: " + type_);
			}
		}
	}
	/// <summary>
	/// Primitive elements come back wrapped in a fresh BDM, so changing the result does not touch
	/// the array. Object and Array elements come back as the stored child itself. Out-of-range
	/// indexes throw from the CLR array or list.
	/// </summary>
	public BDM this[int index]
	{
		get
		{
			if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
			switch (arrayType_)
			{
				case Type.False:
				case Type.True: return Value(((bool[])obj_)[index]);
				case Type.Byte: return Value(((byte[])obj_)[index]);
				case Type.Short: return Value(((short[])obj_)[index]);
				case Type.Int: return Value(((int[])obj_)[index]);
				case Type.Long: return Value(((long[])obj_)[index]);
				case Type.Float: return Value(((float[])obj_)[index]);
				case Type.Double: return Value(((double[])obj_)[index]);
				case Type.String: return Value(((string[])obj_)[index]);
				case Type.Object:
				case Type.Array: return array_[index];

				default: throw new Exception("Invalid array type: " + arrayType_);
			}
		}
	}
	/// <summary>
	/// Throws on a missing key, unlike the GetXValue helpers, which check Contains first and return
	/// their default.
	/// </summary>
	public BDM this[string key]
	{
		get
		{
			if (type_ != Type.Object) throw new Exception("Invalid type: " + type_);
			if (!object_.ContainsKey(key)) throw new Exception("Key '" + key + "' not found");
			return object_[key];
		}
	}

	//Value property accessors
	public bool isNull { get { return type_ == Type.Null; } }
	public bool isBool { get { return type_ == Type.False || type_ == Type.True; } }
	public bool isByte { get { return type_ == Type.Byte; } }
	public bool isShort { get { return type_ == Type.Short; } }
	public bool isInt { get { return type_ == Type.Int; } }
	public bool isLong { get { return type_ == Type.Long; } }
	public bool isFloat { get { return type_ == Type.Float; } }
	public bool isDouble { get { return type_ == Type.Double; } }
	public bool isString { get { return type_ == Type.String; } }
	public bool isObject { get { return type_ == Type.Object; } }
	public bool isArray { get { return type_ == Type.Array; } }
	/// <summary>
	/// Bool arrays may carry either False or True as element tag, so both count.
	/// </summary>
	public bool isBoolArray { get { return type_ == Type.Array && (arrayType_ == Type.False || arrayType_ == Type.True); } }
	public bool isByteArray { get { return type_ == Type.Array && arrayType_ == Type.Byte; } }
	public bool isShortArray { get { return type_ == Type.Array && arrayType_ == Type.Short; } }
	public bool isIntArray { get { return type_ == Type.Array && arrayType_ == Type.Int; } }
	public bool isLongArray { get { return type_ == Type.Array && arrayType_ == Type.Long; } }
	public bool isFloatArray { get { return type_ == Type.Array && arrayType_ == Type.Float; } }
	public bool isDoubleArray { get { return type_ == Type.Array && arrayType_ == Type.Double; } }
	public bool isStringArray { get { return type_ == Type.Array && arrayType_ == Type.String; } }

	//Conversions
	public bool boolVal
	{
		// Null gives false, and numbers are true when non-zero. Strings, objects and arrays are
		// true when length is above zero, so the string "false" gives true.
		get
		{
			switch (type_)
			{
				case Type.Null: return false;
				case Type.False: return false;
				case Type.True: return true;
				case Type.Byte: return ((byte)obj_) != 0;
				case Type.Short: return ((short)obj_) != 0;
				case Type.Int: return ((int)obj_) != 0;
				case Type.Long: return ((long)obj_) != 0;
				case Type.Float: return ((float)obj_) != 0;
				case Type.Double: return ((double)obj_) != 0;
				case Type.Array:
				case Type.Object:
				case Type.String: return length > 0;
				default: throw new Exception("Invalid type: " + type_);
			}
		}
	}
	/// <summary>
	/// Narrowing casts keep the low bits of integers by default: an Int of 300 gives 44. Floating
	/// values drop their fraction, so 3.7 gives 3. Bool, String, Object and Array throw.
	/// </summary>
	public byte byteVal
	{
		get
		{
			switch (type_)
			{
				case Type.Null: return 0;
				case Type.Byte: return (byte)obj_; ;
				case Type.Short: return (byte)((short)obj_);
				case Type.Int: return (byte)((int)obj_);
				case Type.Long: return (byte)((long)obj_);
				case Type.Float: return (byte)((float)obj_);
				case Type.Double: return (byte)((double)obj_);
				default: throw new Exception("Invalid type: " + type_);
			}
		}
	}
	/// <summary>
	/// A Byte payload widens, and an Int of 70000 keeps its low 16 bits and gives 4464.
	/// </summary>
	public short shortVal
	{
		get
		{
			switch (type_)
			{
				case Type.Null: return 0;
				case Type.Byte: return (byte)obj_; ;
				case Type.Short: return (short)obj_; ;
				case Type.Int: return (short)((int)obj_);
				case Type.Long: return (short)((long)obj_);
				case Type.Float: return (short)((float)obj_);
				case Type.Double: return (short)((double)obj_);
				default: throw new Exception("Invalid type: " + type_);
			}
		}
	}
	/// <summary>
	/// Long values keep their low 32 bits, so 4294967297 gives 1. Floating values truncate toward
	/// zero, so -2.9 gives -2.
	/// </summary>
	public int intVal
	{
		get
		{
			switch (type_)
			{
				case Type.Null: return 0;
				case Type.Byte: return (byte)obj_;
				case Type.Short: return (short)obj_;
				case Type.Int: return (int)obj_;
				case Type.Long: return (int)((long)obj_);
				case Type.Float: return (int)((float)obj_);
				case Type.Double: return (int)((double)obj_);
				default: throw new Exception("Invalid type: " + type_);
			}
		}
	}
	/// <summary>
	/// Every integer tag widens without loss; floating values truncate toward zero.
	/// </summary>
	public long longVal
	{
		get
		{
			switch (type_)
			{
				case Type.Null: return 0L;
				case Type.Byte: return (byte)obj_;
				case Type.Short: return (short)obj_;
				case Type.Int: return (int)obj_;
				case Type.Long: return (long)obj_;
				case Type.Float: return (long)((float)obj_);
				case Type.Double: return (long)((double)obj_);
				default: throw new Exception("Invalid type: " + type_);
			}
		}
	}
	/// <summary>
	/// Int, Long and Double may round to the nearest float: the Int 16777217 gives 16777216.
	/// </summary>
	public float floatVal
	{
		get
		{
			switch (type_)
			{
				case Type.Null: return 0f;
				case Type.Byte: return (byte)obj_;
				case Type.Short: return (short)obj_;
				case Type.Int: return (int)obj_;
				case Type.Long: return (long)obj_;
				case Type.Float: return (float)obj_;
				case Type.Double: return (float)((double)obj_);
				default: throw new Exception("Invalid type: " + type_);
			}
		}
	}
	public double doubleVal
	{
		get
		{
			switch (type_)
			{
				case Type.Null: return 0.0;
				case Type.Byte: return (byte)obj_;
				case Type.Short: return (short)obj_;
				case Type.Int: return (int)obj_;
				case Type.Long: return (long)obj_;
				case Type.Float: return (float)obj_;
				case Type.Double: return (double)obj_;
				default: throw new Exception("Invalid type: " + type_);
			}
		}
	}
	/// <summary>
	/// Numbers use the invariant culture, so a Double of 1.5 prints as 1.5 whatever the thread's
	/// locale. Null gives null, and Object or Array throw.
	/// </summary>
	public string stringVal
	{
		get
		{
			switch (type_)
			{
				case Type.Null: return null;
				case Type.False: return "false";
				case Type.True: return "true";
				case Type.Byte: return ((byte)obj_).ToString(CultureInfo.InvariantCulture);
				case Type.Short: return ((short)obj_).ToString(CultureInfo.InvariantCulture);
				case Type.Int: return ((int)obj_).ToString(CultureInfo.InvariantCulture);
				case Type.Long: return ((long)obj_).ToString(CultureInfo.InvariantCulture);
				case Type.Float: return ((float)obj_).ToString(CultureInfo.InvariantCulture);
				case Type.Double: return ((double)obj_).ToString(CultureInfo.InvariantCulture);
				case Type.String: return obj_ as string;
				default: throw new Exception("Invalid type: " + type_);
			}
		}
	}

	/// <summary>
	/// Returns the stored array itself, not a copy. Edits go straight into this value, but a
	/// reference taken before Add, Insert or Remove keeps pointing at the old array.
	/// </summary>
	public bool[] boolArray
	{
		get
		{
			if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
			if (arrayType_ != Type.False && arrayType_ != Type.True) throw new Exception("Invalid array type: " + arrayType_);
			return obj_ as bool[];
		}
	}
	/// <summary>
	/// Same checks and sharing as boolArray. The element tag must match exactly, so an Int array
	/// does not answer longArray.
	/// </summary>
	public byte[] byteArray
	{
		get
		{
			if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
			if (arrayType_ != Type.Byte) throw new Exception("Invalid array type: " + arrayType_);
			return obj_ as byte[];
		}
	}
	public short[] shortArray
	{
		get
		{
			if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
			if (arrayType_ != Type.Short) throw new Exception("Invalid array type: " + arrayType_);
			return obj_ as short[];
		}
	}
	public int[] intArray
	{
		get
		{
			if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
			if (arrayType_ != Type.Int) throw new Exception("Invalid array type: " + arrayType_);
			return obj_ as int[];
		}
	}
	public long[] longArray
	{
		get
		{
			if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
			if (arrayType_ != Type.Long) throw new Exception("Invalid array type: " + arrayType_);
			return obj_ as long[];
		}
	}
	public float[] floatArray
	{
		get
		{
			if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
			if (arrayType_ != Type.Float) throw new Exception("Invalid array type: " + arrayType_);
			return obj_ as float[];
		}
	}
	public double[] doubleArray
	{
		get
		{
			if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
			if (arrayType_ != Type.Double) throw new Exception("Invalid array type: " + arrayType_);
			return obj_ as double[];
		}
	}
	public string[] stringArray
	{
		get
		{
			if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
			if (arrayType_ != Type.String) throw new Exception("Invalid array type: " + arrayType_);
			return obj_ as string[];
		}
	}

	//Value accessors
	public bool GetBoolValue(string key, bool def = false)
	{
		// Contains throws on non-objects, so these helpers fall back to def only for a missing
		// key, not for a wrong container type. A present key with an incompatible tag still throws
		// from the conversion.
		if (!Contains(key)) return def;
		return this[key].boolVal;
	}
	public byte GetByteValue(string key, byte def = 0)
	{
		if (!Contains(key)) return def;
		return this[key].byteVal;
	}
	public short GetShortValue(string key, short def = 0)
	{
		if (!Contains(key)) return def;
		return this[key].shortVal;
	}
	public int GetIntValue(string key, int def = 0)
	{
		if (!Contains(key)) return def;
		return this[key].intVal;
	}
	public long GetLongValue(string key, long def = 0)
	{
		if (!Contains(key)) return def;
		return this[key].longVal;
	}
	public float GetFloatValue(string key, float def = 0)
	{
		if (!Contains(key)) return def;
		return this[key].floatVal;
	}
	public double GetDoubleValue(string key, double def = 0.0)
	{
		if (!Contains(key)) return def;
		return this[key].doubleVal;
	}
	public string GetStringValue(string key, string def = null)
	{
		if (!Contains(key)) return def;
		return this[key].stringVal;
	}

	/// <summary>
	/// Gives the boxed scalar, string or primitive array. It returns null for objects and for
	/// booleans made by Value(bool), whose data is not in obj_.
	/// </summary>
	public object GetRawValue()
	{
		return obj_;
	}
	/// <summary>
	/// Retags this value from the CLR type of obj: passing 7L turns it into a Long, and null is
	/// rejected. A bool changes only the tag.
	/// </summary>
	public void SetRawValue(object obj)
	{
		type_ = TypeOf(obj);
		if (type_ == Type.Null) throw new Exception("Invalid type: " + type_);
		if (!isBool) obj_ = obj;
	}

	//Value accessors (object only)
	public object GetValue(string key)
	{
		// Returns the child's boxed payload, or null for a missing key. Booleans are rebuilt from
		// the tag because Value(bool) and Read store no payload for them.
		if (string.IsNullOrEmpty(key)) throw new Exception("Invalid key");
		if (type_ != Type.Object) throw new Exception("Invalid type: " + type_);
		if (!Contains(key)) return null;
		BDM val = object_[key];
		if (val.isBool) return val.boolVal;
		return val.obj_;
	}
	/// <summary>
	/// Non-BDM values are wrapped with the tag from TypeOf, so unsupported CLR types throw here. A
	/// BDM is stored by reference, so later changes to it show up in this object, and an existing
	/// key is overwritten. An empty key would encode as a lone zero byte, which Read takes as the
	/// end of the object.
	/// </summary>
	public void SetValue(string key, object val)
	{
		if (string.IsNullOrEmpty(key)) throw new Exception("Invalid key");
		if (type_ != Type.Object) throw new Exception("Invalid type: " + type_);
		Type type = TypeOf(val);
		BDM _val = null;
		if (val is BDM)
        {
			_val = val as BDM;
        }
        else
        {
			_val = new BDM() { type_ = type, obj_ = val };
        }
		if (object_.ContainsKey(key)) object_[key] = _val;
		else object_.Add(key, _val);
	}


	//Array functions (array only)
	public void Add<T>(T val)
	{
		// T must be the exact element type of the stored array, because obj_ is cast to T[].
		// Adding to a Long array needs Add(5L), while Add(5) fails the tag check. Either bool tag
		// is accepted for a bool array, since TypeOf splits booleans into False and True.
		if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
		Type type = TypeOf(val);
		if ((arrayType_ == Type.False || arrayType_ == Type.True) && (type == Type.False || type == Type.True)) { }
		else if (type != arrayType_) throw new Exception("Invalid array type: " + arrayType_);
		switch (arrayType_)
		{
			case Type.False:
			case Type.String:
			case Type.True:
			case Type.Byte:
			case Type.Double:
			case Type.Float:
			case Type.Int:
			case Type.Long:
			case Type.Short:
				// Each call copies into a new array one element longer, so building an n-element
				// array by repeated Add copies on the order of n² elements in total.
				T[] array = (obj_ as T[]);
				ArrayUtil.Add(ref array, val);
				obj_ = array;
				break;
			case Type.Array:
			case Type.Object:
				// The tag check above already requires a BDM here, since TypeOf returns Object or
				// Array only for a BDM.
				array_.Add(val as BDM);
				break;

			default: throw new Exception("Invalid array type: " + arrayType_);
		}
	}
	/// <summary>
	/// Same checks as Add. index may range from 0 to length inclusive: for [a,b,c], Insert(1, x)
	/// gives [a,x,b,c].
	/// </summary>
	public void Insert<T>(int index, T val)
	{
		if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
		Type type = TypeOf(val);
		if ((arrayType_ == Type.False || arrayType_ == Type.True) && (type == Type.False || type == Type.True)) { }
		else if (type != arrayType_) throw new Exception("Invalid array type: " + arrayType_);
		switch (arrayType_)
		{
			case Type.False:
			case Type.String:
			case Type.True:
			case Type.Byte:
			case Type.Double:
			case Type.Float:
			case Type.Int:
			case Type.Long:
			case Type.Short:
				T[] array = (obj_ as T[]);
				ArrayUtil.Insert(ref array, index, val);
				obj_ = array;
				break;
			case Type.Array:
			case Type.Object:
				array_.Insert(index, val as BDM);
				break;

			default: throw new Exception("Invalid array type: " + arrayType_);
		}
	}
	/// <summary>
	/// Overwrites in place without resizing, so a reference from intArray and similar sees the
	/// change. index must lie within 0..length-1.
	/// </summary>
	public void Set<T>(int index, T val)
	{
		if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
		Type type = TypeOf(val);
		if ((arrayType_ == Type.False || arrayType_ == Type.True) && (type == Type.False || type == Type.True)) { }
		else if (type != arrayType_) throw new Exception("Invalid array type: " + arrayType_);
		switch (arrayType_)
		{
			case Type.False:
			case Type.String:
			case Type.True:
			case Type.Byte:
			case Type.Double:
			case Type.Float:
			case Type.Int:
			case Type.Long:
			case Type.Short: (obj_ as T[])[index] = val; break;
			case Type.Array:
			case Type.Object:
				array_[index] = val as BDM;
				break;

			default: throw new Exception("Invalid array type: " + arrayType_);
		}
	}


	//Set functions (object only)
	public void Set<T>(string key, T val)
	{
		// Behaves like SetValue with a compile-time type; the same empty-key rule and by-reference
		// storage apply.
		if (string.IsNullOrEmpty(key)) throw new Exception("Invalid key");
		if (type_ != Type.Object) throw new Exception("Invalid type: " + type_);
		Type type = TypeOf(val);
		BDM _val = null;
		if (val is BDM)
        {
			_val = val as BDM;
        }
        else
        {
			_val = new BDM() { type_ = type, obj_ = val };
        }
		if (object_.ContainsKey(key)) object_[key] = _val;
		else object_.Add(key, _val);
	}
	/// <summary>
	/// A null key throws from the dictionary.
	/// </summary>
	public bool Contains(string key)
	{
		if (type_ != Type.Object) throw new Exception("Invalid type: " + type_);
		return object_.ContainsKey(key);
	}

	//Remove functions (object and array)
	public void Remove(int index)
	{
		// For primitive arrays, this builds a new array one element shorter, and removing from an
		// empty one throws when allocating length -1. Object and Array element lists shift in
		// place.
		if (type_ != Type.Array) throw new Exception("Invalid type: " + type_);
		switch (arrayType_)
		{
			case Type.False:
			case Type.True: { var array = obj_ as bool[]; ArrayUtil.RemoveAt(ref array, index); obj_ = array; } break;
			case Type.Byte: { var array = obj_ as byte[]; ArrayUtil.RemoveAt(ref array, index); obj_ = array; } break;
			case Type.Short: { var array = obj_ as short[]; ArrayUtil.RemoveAt(ref array, index); obj_ = array; } break;
			case Type.Int: { var array = obj_ as int[]; ArrayUtil.RemoveAt(ref array, index); obj_ = array; } break;
			case Type.Long: { var array = obj_ as long[]; ArrayUtil.RemoveAt(ref array, index); obj_ = array; } break;
			case Type.Float: { var array = obj_ as float[]; ArrayUtil.RemoveAt(ref array, index); obj_ = array; } break;
			case Type.Double: { var array = obj_ as double[]; ArrayUtil.RemoveAt(ref array, index); obj_ = array; } break;
			case Type.String: { var array = obj_ as string[]; ArrayUtil.RemoveAt(ref array, index); obj_ = array; } break;
			case Type.Array:
			case Type.Object: array_.RemoveAt(index); break;

			default: throw new Exception("Invalid array type: " + arrayType_);
		}
	}
	/// <summary>
	/// A missing key is ignored, as Dictionary.Remove just returns false.
	/// </summary>
	public void Remove(string key)
	{
		if (type_ != Type.Object) throw new Exception("Invalid type: " + type_);
		object_.Remove(key);
	}

	//Dictionary Emulators
	public Dictionary<string, BDM>.Enumerator GetEnumerator()
	{
		// A public GetEnumerator lets foreach walk an object's key/child pairs directly. Arrays
		// throw here and must be walked with length and the indexer.
		if (type_ != Type.Object) throw new Exception("Invalid type: " + type_);
		return object_.GetEnumerator();
	}

	//Encoding and Decoding
	private static void Read(BDM tag, BinaryReader r, bool readType = true, Type type = Type.Null)
	{
		// Decodes one value recursively. Array elements skip the tag byte, because every element
		// shares the array's element tag, so the caller passes readType false and that tag.
		if (readType) tag.type_ = (Type)r.ReadByte();
		else tag.type_ = type;
		// Null has no payload, and False and True need none because the tag holds the value.
		switch (tag.type_)
		{
			case Type.False: break;
			case Type.True: break;
			case Type.Byte:
				tag.obj_ = r.ReadByte();
				break;
			case Type.Short:
				tag.obj_ = r.ReadInt16();
				break;
			case Type.Int:
				tag.obj_ = r.ReadInt32();
				break;
			case Type.Long:
				tag.obj_ = r.ReadInt64();
				break;
			case Type.Float:
				tag.obj_ = r.ReadSingle();
				break;
			case Type.Double:
				tag.obj_ = r.ReadDouble();
				break;
			case Type.String:
				tag.obj_ = ReadString(r);
				break;
			case Type.Array:
				// Array layout: element tag byte, size from ReadSize, then the elements. Bool
				// arrays take one byte per element whatever their tag.
				tag.arrayType_ = (Type)r.ReadByte();
				int length = ReadSize(r);
				switch (tag.arrayType_)
				{
					case Type.False:
					case Type.True:
						bool[] boolArray = new bool[length];
						for (int i = 0; i < length; i++)
						{
							boolArray[i] = r.ReadBoolean();
						}
						tag.obj_ = boolArray;
						break;
					case Type.Byte: tag.obj_ = r.ReadBytes(length); break;
					case Type.Short:
						short[] shortArray = new short[length];
						for (int i = 0; i < length; i++)
						{
							shortArray[i] = r.ReadInt16();
						}
						tag.obj_ = shortArray;
						break;
					case Type.Int:
						int[] intArray = new int[length];
						for (int i = 0; i < length; i++)
						{
							intArray[i] = r.ReadInt32();
						}
						tag.obj_ = intArray;
						break;
					case Type.Long:
						long[] longArray = new long[length];
						for (int i = 0; i < length; i++)
						{
							longArray[i] = r.ReadInt64();
						}
						tag.obj_ = longArray;
						break;
					case Type.Float:
						float[] floatArray = new float[length];
						for (int i = 0; i < length; i++)
						{
							floatArray[i] = r.ReadSingle();
						}
						tag.obj_ = floatArray;
						break;
					case Type.Double:
						double[] doubleArray = new double[length];
						for (int i = 0; i < length; i++)
						{
							doubleArray[i] = r.ReadDouble();
						}
						tag.obj_ = doubleArray;
						break;
					case Type.String:
						string[] stringArray = new string[length];
						for (int i = 0; i < length; i++)
						{
							stringArray[i] = ReadString(r);
						}
						tag.obj_ = stringArray;
						break;
					case Type.Array:
					case Type.Object:
						tag.array_ = new List<BDM>();
						for (int i = 0; i < length; i++)
						{
							BDM newTag = new BDM();
							// Nested objects or arrays are read without their tag byte, matching
							// Write, and each nested object still ends with its own zero byte.
							Read(newTag, r, false, tag.arrayType_);
							tag.array_.Add(newTag);
						}
						break;
				}
				break;
			case Type.Object:
				// Object layout: repeated key string then tagged child, closed by a zero byte. The
				// first byte of each key doubles as the end check.
				tag.object_ = new Dictionary<string, BDM>();
				byte nextType = r.ReadByte();
				while (nextType != 0)
				{
					// Seeking back restores the key's first byte so ReadString sees the whole key.
					// On a stream that cannot seek, this throws NotSupportedException.
					r.BaseStream.Seek(-1, SeekOrigin.Current);
					string key = ReadString(r);
					BDM obj = new BDM();
					Read(obj, r);
					tag.object_.Add(key, obj);
					nextType = r.ReadByte();
				}
				break;
		}
	}

	private static void Write(BDM tag, BinaryWriter w, bool writeType = true, Type type = Type.Null)
	{
		// Mirrors Read: writeType false drops the tag byte for array elements. Multi-byte numbers
		// use BinaryWriter's little-endian layout, so Int 1 becomes 'i' then 01 00 00 00.
		if (writeType) w.Write((byte)tag.type_);
		switch (tag.type_)
		{
			case Type.False: break;
			case Type.True: break;
			case Type.Byte:
				w.Write((byte)tag.obj_);
				break;
			case Type.Short:
				w.Write((short)tag.obj_);
				break;
			case Type.Int:
				w.Write((int)tag.obj_);
				break;
			case Type.Long:
				w.Write((long)tag.obj_);
				break;
			case Type.Float:
				w.Write((float)tag.obj_);
				break;
			case Type.Double:
				w.Write((double)tag.obj_);
				break;
			case Type.String:
				WriteString((string)tag.obj_, w);
				break;
			case Type.Array:
				// The element count comes from length, so it matches the number of elements
				// written below.
				w.Write((byte)tag.arrayType_);
				WriteSize(tag.length, w);
				switch (tag.arrayType_)
				{
					case Type.False: WriteArray<bool>((bool[])tag.obj_, w); break;
					case Type.True: WriteArray<bool>((bool[])tag.obj_, w); break;
					case Type.Byte: WriteArray<byte>((byte[])tag.obj_, w); break;
					case Type.Short: WriteArray<short>((short[])tag.obj_, w); break;
					case Type.Int: WriteArray<int>((int[])tag.obj_, w); break;
					case Type.Long: WriteArray<long>((long[])tag.obj_, w); break;
					case Type.Float: WriteArray<float>((float[])tag.obj_, w); break;
					case Type.Double: WriteArray<double>((double[])tag.obj_, w); break;
					case Type.String: WriteArray<string>((string[])tag.obj_, w); break;
					case Type.Array:
					case Type.Object:
						for (int i = 0; i < tag.array_.Count; i++)
						{
							Write(tag.array_[i], w, false, tag.arrayType_);
						}
						break;
				}
				break;
			// An object holding only key a mapped to Int 1 encodes as 'O', 'a', 0, 'i', 01 00 00
			// 00, then the closing 0: nine bytes in all. Keys come out in the dictionary's
			// enumeration order.
			case Type.Object:
				foreach (KeyValuePair<string, BDM> child in tag.object_)
				{
					WriteString(child.Key, w);
					Write(child.Value, w);
				}
				w.Write((byte)0);
				break;
		}
	}
	/// <summary>
	/// Picks the writer overload by testing typeof(T). The cast through object unboxes to the
	/// concrete type, because a generic T cannot be passed to BinaryWriter.Write directly. Only one
	/// branch matches a given T.
	/// </summary>
	private static void WriteArray<T>(T[] array, BinaryWriter w)
	{
		if (typeof(T) == typeof(bool))
			for (int i = 0; i < array.Length; i++)
				w.Write((bool)(object)array[i]);
		if (typeof(T) == typeof(byte))
			for (int i = 0; i < array.Length; i++)
				w.Write((byte)(object)array[i]);
		if (typeof(T) == typeof(short))
			for (int i = 0; i < array.Length; i++)
				w.Write((short)(object)array[i]);
		if (typeof(T) == typeof(int))
			for (int i = 0; i < array.Length; i++)
				w.Write((int)(object)array[i]);
		if (typeof(T) == typeof(long))
			for (int i = 0; i < array.Length; i++)
				w.Write((long)(object)array[i]);
		if (typeof(T) == typeof(float))
			for (int i = 0; i < array.Length; i++)
				w.Write((float)(object)array[i]);
		if (typeof(T) == typeof(double))
			for (int i = 0; i < array.Length; i++)
				w.Write((double)(object)array[i]);
		if (typeof(T) == typeof(string))
			for (int i = 0; i < array.Length; i++)
				WriteString((string)(object)array[i], w);
	}

	/// <summary>
	/// Sizes up to 254 take one byte. The byte 255 flags a following 32-bit count, so 300 reads as
	/// FF then 2C 01 00 00.
	/// </summary>
	private static int ReadSize(BinaryReader r)
	{
		byte length = r.ReadByte();
		int size = length == (byte)255 ? r.ReadInt32() : (int)length;
		if (size < 0) throw new Exception("Invalid size: " + size);
		//Every array element takes at least one byte, so the size cannot exceed what is left
		Stream s = r.BaseStream;
		// Streams that cannot seek skip this check.
		if (s.CanSeek && size > s.Length - s.Position) throw new Exception("Invalid size: " + size);
		return size;
	}
	/// <summary>
	/// Mirror of ReadSize. 254 is the largest one-byte size because 255 is the marker, so a size of
	/// 255 is written as FF FF 00 00 00.
	/// </summary>
	private static void WriteSize(int size, BinaryWriter w)
	{
		if (size <= 254) w.Write((byte)size);
		else
		{
			w.Write((byte)255);
			w.Write(size);
		}
	}

	//Strings are UTF-8, ended by a zero byte
	private static string ReadString(BinaryReader r)
	{
		// Bytes are collected until the terminator and decoded together, so multi-byte UTF-8
		// characters decode as a whole. A stream ending before the zero byte throws
		// EndOfStreamException.
		List<byte> str = new List<byte>();
		byte b = r.ReadByte();
		while (b != 0)
		{
			str.Add(b);
			b = r.ReadByte();
		}
		return Encoding.UTF8.GetString(str.ToArray());
	}
	private static void WriteString(string str, BinaryWriter w)
	{
		// A null string throws from Encoding.GetBytes.
		w.Write(Encoding.UTF8.GetBytes(str));
		w.Write((byte)0);
	}

	//Input
	public BDM(Stream stream, bool dispose = true)
	{
		// Reads one root value from the current position, and by default disposes the stream
		// afterwards. Pass dispose false to read further values from the same stream. Objects need
		// a seekable stream.
		BinaryReader r = new BinaryReader(stream);
		Read(this, r);
		if (dispose) r.BaseStream.Dispose();
	}

	public BDM(byte[] bytes)
	{
		// A MemoryStream over the bytes can seek, so object decoding and the size check in
		// ReadSize both work. Bytes after the root value are ignored.
		BinaryReader r = new BinaryReader(new MemoryStream(bytes));
		Read(this, r);
		r.BaseStream.Dispose();
	}

	//Output
	public byte[] GetBytes()
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		Write(this, w);
		// Flush pushes BinaryWriter's buffered output into the MemoryStream before ToArray copies
		// it out.
		w.Flush();
		return ms.ToArray();
	}

	public void Save(Stream stream, bool dispose = true)
	{
		// Encodes fully in memory first, so an encoding failure writes nothing to the stream.
		byte[] bytes = GetBytes();
		stream.Write(bytes, 0, bytes.Length);
		stream.Flush();
		if (dispose) stream.Dispose();
	}

	public override string ToString()
	{
		// Debug text of tag and value: Int 5 gives {int}5, and a three-element Int array gives
		// {array:Int}3, using the enum name.
		switch (type_)
		{
			case Type.Null: return "{null}";
			case Type.False: return "{bool}" + stringVal;
			case Type.True: return "{bool}" + stringVal;
			case Type.Byte: return "{byte}" + stringVal;
			case Type.Short: return "{short}" + stringVal;
			case Type.Int: return "{int}" + stringVal;
			case Type.Long: return "{long}" + stringVal;
			case Type.Float: return "{float}" + stringVal;
			case Type.Double: return "{double}" + stringVal;
			case Type.String: return "{string}" + stringVal;
			case Type.Object: return "{object}" + length;
			case Type.Array: return "{array:" + arrayType_ + "}" + length;

			default: return base.ToString();
		}
	}

	/// <summary>
	/// Copy-based helpers. Each hands back a fresh array through the ref parameter, so callers must
	/// store it back, as the BDM mutators do with obj_.
	/// </summary>
	private class ArrayUtil
	{
		public static void RemoveAt<T>(ref T[] array, int index)
		{
			// For [a,b,c] and index 1, element 0 keeps its slot and element 2 shifts to slot 1,
			// giving [a,c]. An index outside the array throws while copying.
			T[] newArray = new T[array.Length - 1];
			for (int i = 0; i < array.Length; i++)
			{
				if (i != index) newArray[(i < index ? i : i - 1)] = array[i];
			}
			array = newArray;
		}

		public static void Add<T>(ref T[] array, T item)
		{
			// Copies into an array one element longer and puts item in the last slot.
			T[] newArray = new T[array.Length + 1];
			for (int i = 0; i < array.Length; i++)
			{
				newArray[i] = array[i];
			}
			newArray[array.Length] = item;
			array = newArray;
		}

		public static void Insert<T>(ref T[] array, int index, T item)
		{
			T[] newArray = new T[array.Length + 1];
			for (int i = 0; i < array.Length; i++)
			{
				// Elements before index keep their slot and the rest move up by one, leaving slot
				// index free for item.
				newArray[(i < index ? i : i + 1)] = array[i];
			}
			newArray[index] = item;
			array = newArray;
		}
	}

}
