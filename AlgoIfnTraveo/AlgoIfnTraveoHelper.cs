/*
 * Holds small utilities for the algorithm classes: a stopwatch for timing, 32-bit rotations,
 * byte-array comparisons, a JSON round trip from an object to a dictionary, splitting a buffer on
 * a separator byte, and base64url decoding. Only the stopwatch is shared state, and StartTimer,
 * StopTimer and GetElapsedTime work on it together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Newtonsoft.Json;

namespace AlgoIfnTraveo
{
    [Serializable]
    public class AlgoIfnTraveoHelper
    {
        /// <summary>
        /// Calling Start after Stop resumes the count instead of resetting it, so GetElapsedTime
        /// returns the total of all started intervals.
        /// </summary>
        Stopwatch stopWatch = new Stopwatch();
        public void StartTimer()
        {
            stopWatch.Start();
        }

        public void StopTimer()
        {
            stopWatch.Stop();
        }

        public double GetElapsedTime()
        {
            return stopWatch.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// C# masks a uint shift count to its low five bits, so count 0 returns value unchanged.
        /// For count 8, 0x12345678 becomes 0x34567812.
        /// </summary>
        public uint RotateLeft(uint value, int count)
        {
            return (value << count) | (value >> (32 - count));
        }

        public uint RotateRight(uint value, int count)
        {
            return (value >> count) | (value << (32 - count));
        }

        public bool CompareArrays(byte[] a, byte[] b)
        {
            if ((a.Length != b.Length))
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!(a[i] == b[i]))//compare bytes
                    return false;
            }
            return true;
        }

        public bool CompareArrays(byte[] a, byte[] b, long length)
        {
            if (length > a.Length || length > b.Length)
                return false;
            for (long i = 0; i < length; i++)
            {
                if (!(a[i] == b[i])) //compare bytes
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Checks that each start index lies inside its array and that length bytes fit after it,
        /// then compares a[indexA+i] with b[indexB+i].
        /// </summary>
        public bool CompareArrays(byte[] a, byte[] b, long indexA, long indexB, long length)
        {
            if (length > a.Length || length > b.Length)
                return false;
            if (!(indexA < a.Length))
                return false;
            if (!(indexB < b.Length))
                return false;
            if ((a.Length - indexA < length))
                return false;
            if ((b.Length - indexB < length))
                return false;
            for (long i = 0; i < length; i++)
            {
                if (!(a[indexA + i] == b[indexB + i])) //compare bytes
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Serializes obj to JSON and reads it back, so the keys are the JSON property names the
        /// serializer writes.
        /// </summary>
        public Dictionary<string, TValue> ToDictionary<TValue>(object obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            var dictionary = JsonConvert.DeserializeObject<Dictionary<string, TValue>>(json);
            return dictionary;
        }
        /// <summary>
        /// Runs lazily as an iterator, and each separator ends the current piece. For example,
        /// {1,0,2,0} split on 0 yields {1}, {2} and a final empty array, and an empty buffer yields
        /// one empty array.
        /// </summary>
        public IEnumerable<byte[]> SplitByteArray(byte splitByte, byte[] buffer)
        {
            var bytes = new List<byte>();

            foreach (var b in buffer)
            {
                if (b != splitByte)
                    bytes.Add(b);
                else
                {
                    yield return bytes.ToArray();
                    bytes.Clear();
                }
            }

            yield return bytes.ToArray();
        }


        public byte[] base64urldecode(string arg)
        {
            string s = arg;
            s = s.Replace('-', '+'); // 62nd char of encoding
            s = s.Replace('_', '/'); // 63rd char of encoding
            switch (s.Length % 4) // Pad with '=' as appropriate
            {
                case 0: break; // No pad chars in this case
                case 2: s += "=="; break; // Two pad chars
                case 3: s += "="; break; // One pad char
                // A remainder of 1 can never come from base64 output, so that case throws.
                default: throw new System.Exception("Illegal base64url string!");
            }
            var bytes = Convert.FromBase64String(s); // Standard base64 decoder

            return bytes;
        }
    }
}
