// Stands in for UnityEngine.Random: a seedable xorshift128 generator (same seed, same sequence), with Range, value, unit shapes, rotation, ColorHSV.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State { [SerializeField] internal int s0, s1, s2, s3; }
        static uint x, y, z, w;
        /// <summary>
        /// Seeds with a fixed value, so unless InitState or state is set, each run produces the
        /// same sequence; Unity itself seeds its generator with a value that changes from one
        /// start-up to the next.
        /// </summary>
        static Random() { InitState(0x1234567); }
        internal static void Reset() => InitState(0x1234567);

        public static void InitState(int seed)
        {
            // the xorshift128 state from the seed, as a Mersenne-style initialisation
            x = (uint)seed; y = x * 1812433253u + 1; z = y * 1812433253u + 1; w = z * 1812433253u + 1;
        }
        [Obsolete] public static int seed { get => (int)x; set => InitState(value); }
        public static State state
        {
            get => new State { s0 = (int)x, s1 = (int)y, s2 = (int)z, s3 = (int)w };
            set { x = (uint)value.s0; y = (uint)value.s1; z = (uint)value.s2; w = (uint)value.s3; }
        }
        static uint Next()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            return w = w ^ (w >> 19) ^ t ^ (t >> 8);
        }
        static float NextFloat01() => (Next() & 0x7FFFFF) / 8388607f; // [0, 1] inclusive
        public static float value => NextFloat01();
        public static float Range(float min, float max) => min + (max - min) * NextFloat01();
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max < min) { uint span = (uint)(min - max); return min - (int)(Next() % span); }
            return min + (int)(Next() % (uint)(max - min));
        }
        public static Vector3 insideUnitSphere
        {
            get
            {
                var d = onUnitSphere; float r = (float)Math.Pow(NextFloat01(), 1.0 / 3.0);
                return d * r;
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                float zz = Range(-1f, 1f), a = Range(0f, Mathf.PI * 2f), r = (float)Math.Sqrt(1f - zz * zz);
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), zz);
            }
        }
        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, Mathf.PI * 2f), r = (float)Math.Sqrt(NextFloat01()); return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a)); }
        }
        public static Quaternion rotation
        {
            get
            {
                float u1 = NextFloat01(), u2 = NextFloat01() * Mathf.PI * 2f, u3 = NextFloat01() * Mathf.PI * 2f;
                float a = (float)Math.Sqrt(1 - u1), b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }
        public static Quaternion rotationUniform => rotation;
        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            var c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value), true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
