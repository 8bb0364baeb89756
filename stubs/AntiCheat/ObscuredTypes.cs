// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredInt/ObscuredDouble/ObscuredBool (the package is not on these machines): keeps its value XOR-encrypted with a random per-value key, plus a plain honeypot copy that, if altered in memory, no longer matches and reports tampering.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    internal static class ObscuredKeys
    {
        // Never 0 for a value that was set, so the stored bits differ from the plain value.
        // default(struct) has key 0, encrypted 0 and honeypot 0, which decrypts to 0/false and matches.
        internal static int NewIntKey()
        {
            return Random.Shared.Next(1, int.MaxValue);
        }

        internal static long NewLongKey()
        {
            return Random.Shared.NextInt64(1, long.MaxValue);
        }
    }

    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        private int key;
        private int encrypted;
        private int honeypot;

        private ObscuredInt(int value)
        {
            key = ObscuredKeys.NewIntKey();
            encrypted = value ^ key;
            honeypot = value;
        }

        private int Value
        {
            get
            {
                int value = encrypted ^ key;
                if (value != honeypot)
                {
                    Detectors.ObscuredCheatingDetector.OnTamper();
                }
                return value;
            }
        }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.Value; }

        public static ObscuredInt operator ++(ObscuredInt value) { return new ObscuredInt(value.Value + 1); }
        public static ObscuredInt operator --(ObscuredInt value) { return new ObscuredInt(value.Value - 1); }

        public override string ToString() { return Value.ToString(); }
        public bool Equals(ObscuredInt other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is ObscuredInt other && Equals(other); }
        public override int GetHashCode() { return Value.GetHashCode(); }
    }

    public struct ObscuredDouble : IEquatable<ObscuredDouble>
    {
        private long key;
        private long encrypted;
        private double honeypot;

        private ObscuredDouble(double value)
        {
            key = ObscuredKeys.NewLongKey();
            encrypted = BitConverter.DoubleToInt64Bits(value) ^ key;
            honeypot = value;
        }

        private double Value
        {
            get
            {
                long bits = encrypted ^ key;
                // Compared bit for bit, so NaN and -0.0 round-trip without a false alarm.
                if (bits != BitConverter.DoubleToInt64Bits(honeypot))
                {
                    Detectors.ObscuredCheatingDetector.OnTamper();
                }
                return BitConverter.Int64BitsToDouble(bits);
            }
        }

        public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
        public static implicit operator double(ObscuredDouble value) { return value.Value; }

        public override string ToString() { return Value.ToString(); }
        public bool Equals(ObscuredDouble other) { return Value.Equals(other.Value); }
        public override bool Equals(object obj) { return obj is ObscuredDouble other && Equals(other); }
        public override int GetHashCode() { return Value.GetHashCode(); }
    }

    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        private int key;
        private int encrypted;
        private bool honeypot;

        private ObscuredBool(bool value)
        {
            key = ObscuredKeys.NewIntKey();
            encrypted = (value ? 1 : 0) ^ key;
            honeypot = value;
        }

        private bool Value
        {
            get
            {
                int plain = encrypted ^ key;
                if (plain != (honeypot ? 1 : 0))
                {
                    Detectors.ObscuredCheatingDetector.OnTamper();
                }
                return plain != 0;
            }
        }

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool value) { return value.Value; }

        public override string ToString() { return Value.ToString(); }
        public bool Equals(ObscuredBool other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is ObscuredBool other && Equals(other); }
        public override int GetHashCode() { return Value.GetHashCode(); }
    }
}
