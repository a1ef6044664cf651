/*
 * Stores three-component vectors at integer frame times, writing X, Y and Z side by side per frame
 * in half or float encoding, with times kept as byte deltas. ReadStream or the sorted AddFrame
 * fills the frames. Reduce runs the same greedy line fitting as the scalar curve but compares
 * squared distances, and GetDeviation feeds the base SimplifyRange. FindMaxDeviation works on
 * frame times: it maps them to indices with the FindIndex binary search and measures perpendicular
 * distance with GetVectorDeviation. Sample interpolates linearly by time.
 */
using UnityEngine;
using System.Collections.Generic;

// this class stores streams and allows basic operations such as filtering


namespace App.Registration
{
    public class Vector3Curve : KeyframeCurveBase
    {
        protected class Vector3Frame : Frame
        {
            public Vector3Frame(int n, Geometry.Vector3Data vector3) : base(n)
            {
                Value = vector3;
            }

            public Geometry.Vector3Data Value;
        }

        public Vector3Curve()
        {
            ComponentCount = 3;
            Frames = new List<KeyframeCurveBase.Frame>();
        }

        public override float GetDeviation(int p, int q, int m)
        {
            // Distance from frame m to the point at the same index fraction between frames p and
            // q. With (0,0,0) at 0, (2,2,0) at 2 and (1,0,0) at 1, the line point is (1,1,0) and
            // the error is 1.
            Geometry.Vector3Data bef = ((Vector3Frame)Frames[p]).Value + (((Vector3Frame)Frames[q]).Value - ((Vector3Frame)Frames[p]).Value) * ((m - p) / (float)(q - p));
            float err = (((Vector3Frame)Frames[m]).Value - bef).Magnitude();

            return err;
        }

        public override void FindMaxDeviation(int i, int startframe, out int wrongestframe, out float e)
        {
            // i and startframe are frame times, not indices; a time with no exact frame leaves
            // both outputs at -1.
            int start = FindIndex(i);
            int end = FindIndex(startframe);

            wrongestframe = -1;
            e = -1;

            if (start < 0 || end < 0)
                return;


            e = 0;
            // Scans the frames strictly between the two and reports the worst one's Time, not its
            // index. If every frame lies on the line, e ends at 0 and wrongestframe stays -1.
            for (int j = start + 1; j < end; j++)
            {
                float dist = GetVectorDeviation(((Vector3Frame)Frames[start]).Value, ((Vector3Frame)Frames[end]).Value, ((Vector3Frame)Frames[j]).Value);
                if (dist > e)
                {
                    e = dist;
                    wrongestframe = Frames[j].Time;
                }
            }
        }

        public override void ReadStream(byte[] data, int deltaOffset, int dataOffset, int frameCount, StreamType type)
        {
            // Each frame spans three values of attributeSize bytes, so half components sit at +0,
            // +2, +4 and float ones at +0, +4, +8. Times accumulate from the delta bytes.
            int attributeSize = ComponentSizes[(int)type];
            int current = 0;
            Geometry.Vector3Data v = Geometry.Vector3Data.Zero;

            for (int i = 0; i < frameCount; i++)
            {
                current += data[deltaOffset + i];

                switch (type)
                {
                    case StreamType.ST_HALF:
                        v.X = ReadHalf(data, dataOffset + i * attributeSize * 3);
                        v.Y = ReadHalf(data, dataOffset + i * attributeSize * 3 + 2);
                        v.Z = ReadHalf(data, dataOffset + i * attributeSize * 3 + 4);
                        break;

                    case StreamType.ST_FLOAT:
                        v.X = System.BitConverter.ToSingle(data, dataOffset + i * attributeSize * 3);
                        v.Y = System.BitConverter.ToSingle(data, dataOffset + i * attributeSize * 3 + 4);
                        v.Z = System.BitConverter.ToSingle(data, dataOffset + i * attributeSize * 3 + 8);
                        break;
                }

                Vector3Frame frame = new Vector3Frame(current, v);
                Frames.Add(frame);
            }
        }

        public override void Reduce(float err)
        {
            Geometry.Vector3Data slope;
            int start = 0;
            int end = 1;
            Geometry.Vector3Data interpolated;

            // The squared threshold lets comparisons use SqrMagnitude. err 0.1 becomes 0.01, and a
            // frame exactly 0.1 away counts as outside.
            float err2 = (err * err);

            if (Frames.Count < 2)
                return;

            // The slope is a step vector per index, not a rate per time.
            slope = (((Vector3Frame)Frames[end]).Value - ((Vector3Frame)Frames[start]).Value) * (1f / (end - start));

            while (end < Frames.Count)
            {
                // Frame start+1 defined the slope, so testing starts after it.
                end++;
                interpolated = ((Vector3Frame)Frames[start]).Value + slope * (end - start);
                // Grows the segment while each next frame stays strictly within err of the
                // extended line.
                while (end < Frames.Count)
                {
                    Geometry.Vector3Data test = ((Vector3Frame)Frames[end]).Value - interpolated;
                    if (test.SqrMagnitude() < err2)
                    {
                        end++;
                        interpolated += slope;
                    }
                    else
                        break;
                }

                if (end >= Frames.Count)
                    break;

                // At the first frame off the line, a slope aimed straight at it is tried, and
                // every frame in between must still fit.
                Geometry.Vector3Data nextSlope = (((Vector3Frame)Frames[end]).Value -
                    ((Vector3Frame)Frames[start]).Value) * (1f / (end - start));

                bool thisisfine = true;

                for (int i = start + 1; i < end; i++)
                {
                    Geometry.Vector3Data test = ((Vector3Frame)Frames[start]).Value + nextSlope * (i - start);
                    if ((((Vector3Frame)Frames[i]).Value - test).SqrMagnitude() >= err2)
                        thisisfine = false;
                }

                // If they fit, the segment keeps growing with the new slope; otherwise the run
                // closes at end-1.
                if (thisisfine)
                {
                    slope = nextSlope;
                }
                else
                {
                    // remove all inbetween values
                    for (int i = start + 1; i < end - 1; i++)
                    {
                        // Frames strictly between start and end-1 are flagged. end-1 stays as the
                        // closing point and becomes the next anchor, so consecutive segments share
                        // it.
                        Frames[i].IsRemoved = true;
                    }
                    start = end - 1;
                    end = start + 1;
                    if (end >= Frames.Count)
                        break;

                    // start over again
                    slope = (((Vector3Frame)Frames[end]).Value -
                        ((Vector3Frame)Frames[start]).Value) * (1f / (end - start));
                }

            }
            // Frames after the final anchor fit the last line, and all but the last frame are
            // flagged, so Reduce keeps the first and last frames.
            for (int i = start + 1; i < Frames.Count - 1; i++)
            {
                Frames[i].IsRemoved = true;
            }
        }

        public override string ToString()
        {
            string s = string.Empty;
            for (int i = 0; i < Frames.Count; i++)
            {
                s = s + FormatFrame(i) + "\n";
            }
            return s;
        }

        public override void WriteStream(ref byte[] data, ref int idx, StreamType type)
        {
            // Frame i starts at idx + i * 3 * attributeSize, with X, Y, Z in order. In half
            // format, frame 2 starts at idx + 12 and its Y at idx + 14. idx then advances past all
            // frames.
            int attributeSize = ComponentSizes[(int)type];
            byte[] ar = new byte[attributeSize];
            byte[] br = new byte[attributeSize];
            byte[] cr = new byte[attributeSize];

            for (int i = 0; i < Frames.Count; i++)
            {
                Vector3Frame frame = (Vector3Frame)Frames[i];

                switch (type)
                {
                    case StreamType.ST_HALF:
                        ar = WriteHalf(frame.Value.X);
                        br = WriteHalf(frame.Value.Y);
                        cr = WriteHalf(frame.Value.Z);
                        break;

                    case StreamType.ST_FLOAT:
                        ar = System.BitConverter.GetBytes(frame.Value.X);
                        br = System.BitConverter.GetBytes(frame.Value.Y);
                        cr = System.BitConverter.GetBytes(frame.Value.Z);
                        break;
                }

                for (int j = 0; j < attributeSize; j++)
                {
                    data[idx + i * attributeSize * 3 + j + attributeSize * 0] = ar[j];
                    data[idx + i * attributeSize * 3 + j + attributeSize * 1] = br[j];
                    data[idx + i * attributeSize * 3 + j + attributeSize * 2] = cr[j];
                }
            }
            idx = idx + Frames.Count * attributeSize * 3;
        }

        public override void WriteDeltas( ref byte[] data, ref int idx )
        {
            // Frame 0's absolute time comes first, then byte gaps; any gap over 255 is logged and
            // still cast.
            data[idx] = (byte)Frames[0].Time;
            for (int i = 1; i < Frames.Count; i++)
            {
                int delta = Frames[i].Time - Frames[i - 1].Time;
                if (delta > 255)
                    App.Globals.Global.LogErrorMessage("delta > 255 : " + delta, null);
                data[idx + i] = (byte)delta;
            }
            idx = idx + Frames.Count;
        }

        public void AddFrame(int n, Geometry.Vector3Data v)
        {
            // Sorted insert, placed after frames of equal time.
            Vector3Frame _newframe = new Vector3Frame(n, v);

            // append if first frame or last frame is smaller than requirement
            if ((Frames.Count > 0 && Frames[Frames.Count - 1].Time < n) || Frames.Count == 0)
            {
                Frames.Add(_newframe);
            }
            else
            {
                int sortedPosition = 0;
                for (; sortedPosition < Frames.Count; sortedPosition++)
                {
                    if (Frames[sortedPosition].Time > n)
                    {
                        break;
                    }
                }
                Frames.Insert(sortedPosition, _newframe);
            }
        }

        protected float GetVectorDeviation(Geometry.Vector3Data p, Geometry.Vector3Data q, Geometry.Vector3Data m)
        {
            // Perpendicular distance from m to the infinite line through p and q, computed as |(m
            // - p) × (q - p)| / |q - p|. With p = (0,0,0), q = (2,0,0) and m = (1,1,0), that gives
            // 2 / 2 = 1. Equal p and q make it 0/0, a NaN that never wins the comparison in
            // FindMaxDeviation.
            Geometry.Vector3Data s = (q - p);
            float proj = Geometry.Vector3Data.Cross(m - p, s).Magnitude();
            float denom = s.Magnitude();

            return proj / denom;
        }

        public Geometry.Vector3Data GetValue(int p)
        {
            return ((Vector3Frame)Frames[p]).Value;
        }

        public Geometry.Vector3Data Sample(int frame)
        {
            // Exact times return their frame; otherwise the scan stops at the first later frame.
            // Before the first frame next is 0, and past the last it stays 0, so prev >= next
            // holds and the edge value is returned. Between frames the value is interpolated by
            // time.
            int prev = 0;
            int next = 0;
            int same = -1;
            int i;
            for (i = 0; i < Frames.Count; i++)
            {
                if (Frames[i].Time == frame)
                {
                    same = i;
                    break;
                }

                if (Frames[i].Time < frame)
                    prev = i;
                else
                {
                    next = i;
                    break;
                }
            }

            if (same > -1)
                return ((Vector3Frame)Frames[same]).Value;

            if (prev >= next)
                return ((Vector3Frame)Frames[prev]).Value;

            Geometry.Vector3Data result = ((Vector3Frame)Frames[prev]).Value + (((Vector3Frame)Frames[next]).Value - ((Vector3Frame)Frames[prev]).Value) *
                ((frame - Frames[prev].Time) / (float)(Frames[next].Time - Frames[prev].Time));

            return result;
        }

        public int FindIndex(int p)
        {
            // Lower-bound binary search over the sorted times, followed by an exact-match check.
            // Times 0, 3, 7, 9 give index 2 for 7 and -1 for 5.
            int start = 0;
            int end = Frames.Count;
            while (start < end)
            {
                int mid = (start + end) / 2;
                if (Frames[mid].Time >= p)
                    end = mid;
                else
                    start = mid + 1;
            }
            if (start < Frames.Count && Frames[start].Time == p)
                return start;

            return -1;
        }

        public string FormatFrame(int p)
        {
            // Time and three five-decimal components, with periods turned into commas.
            Vector3Frame h = (Vector3Frame)Frames[p];
            string o = Frames[p].Time + " " + h.Value.X.ToString("F5") + " " + h.Value.Y.ToString("F5") + " " + h.Value.Z.ToString("F5");
            o = o.Replace('.', ',');
            return o;
        }
    }
}
