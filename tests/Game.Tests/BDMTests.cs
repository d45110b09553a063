/*
 * Checks that a BDM object round-trips through its bytes: it holds one value of each scalar type,
 * one array of each element type and an array of nested objects. The tree is built with Set, Array
 * and Add, written with GetBytes and parsed by the byte constructor. Each field is then read back
 * through the typed getters and the indexer.
 */
using System.Linq;
using Xunit;

// The binary tag codec that settings, profiles and saves are written in.
public class BDMTests
{
	[Fact]
	public void NestedObjectWithArraysOfEachTypeRoundTrips()
	{
		BDM root = BDM.Object();
		root.Set("name", "save one");
		root.Set("level", 7);
		// 1L << 40 is 1,099,511,627,776, beyond int range, so this value cannot pass through an
		// int.
		root.Set("big", 1L << 40);
		root.Set("ratio", 0.25f);
		// One third has no exact binary form, so the exact equality below holds only if every bit
		// of the double survives.
		root.Set("precise", 1.0 / 3.0);
		root.Set("small", (short)-3);
		root.Set("flag", (byte)9);
		root.Set("on", true);
		root.Set("bools", BDM.Array(new bool[] { true, false, true }));
		root.Set("bytes", BDM.Array(new byte[] { 1, 2, 255 }));
		root.Set("shorts", BDM.Array(new short[] { -1, 300 }));
		root.Set("ints", BDM.Array(new int[] { 5, -6, int.MaxValue }));
		// long.MinValue and int.MaxValue above put the sign and top bits at their extremes.
		root.Set("longs", BDM.Array(new long[] { long.MinValue, 2 }));
		root.Set("floats", BDM.Array(new float[] { 1.5f, -2.25f }));
		root.Set("doubles", BDM.Array(new double[] { 3.125, -0.5 }));
		root.Set("strings", BDM.Array(new string[] { "a", "", "ü", "€ 日本" }));   // UTF-8
		// The element type is given up front because the array is still empty here.
		BDM children = BDM.Array(BDM.Type.Object);
		BDM child = BDM.Object();
		child.Set("id", 42);
		child.Set("tags", BDM.Array(new string[] { "x" }));
		children.Add(child);
		root.Set("children", children);

		BDM read = new BDM(root.GetBytes());

		Assert.Equal("save one", read.GetStringValue("name"));
		Assert.Equal(7, read.GetIntValue("level"));
		Assert.Equal(1L << 40, read.GetLongValue("big"));
		Assert.Equal(0.25f, read.GetFloatValue("ratio"));
		Assert.Equal(1.0 / 3.0, read.GetDoubleValue("precise"));
		Assert.Equal((short)-3, read.GetShortValue("small"));
		Assert.Equal((byte)9, read.GetByteValue("flag"));
		Assert.True(read.GetBoolValue("on"));
		Assert.Equal(new[] { true, false, true }, read["bools"].boolArray);
		Assert.Equal(new byte[] { 1, 2, 255 }, read["bytes"].byteArray);
		Assert.Equal(new short[] { -1, 300 }, read["shorts"].shortArray);
		Assert.Equal(new[] { 5, -6, int.MaxValue }, read["ints"].intArray);
		Assert.Equal(new[] { long.MinValue, 2 }, read["longs"].longArray);
		Assert.Equal(new[] { 1.5f, -2.25f }, read["floats"].floatArray);
		Assert.Equal(new[] { 3.125, -0.5 }, read["doubles"].doubleArray);
		Assert.Equal(new[] { "a", "", "ü", "€ 日本" }, read["strings"].stringArray);
		Assert.Equal(1, read["children"].length);
		Assert.Equal(42, read["children"][0].GetIntValue("id"));
		Assert.Equal("x", read["children"][0]["tags"].stringArray.Single());
		// Writing the read tree again must give the same bytes as the first write.
		Assert.Equal(root.GetBytes(), read.GetBytes());
	}
}
