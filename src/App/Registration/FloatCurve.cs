/*
 * Stores float values at integer frame times and converts them to and from byte streams in byte,
 * half or float encoding, with times kept as byte deltas. ReadStream or the sorted AddFrame fills
 * the frames. Reduce fits straight lines along the frame sequence and flags the frames those lines
 * already cover, leaving deletion to the base RemoveMarked. GetDeviation supplies the error
 * measure for the base SimplifyRange. Sample interpolates linearly by time, and the Convert
 * methods rewrite stored values in place.
 */
using UnityEngine;
using System.Collections.Generic;

// this class stores streams and allows basic operations such as filtering


namespace App.Registration
{
    public class FloatCurve : KeyframeCurveBase
    {
        protected class FloatFrame : Frame
        {
            public FloatFrame(int n, float s) : base(n)
            {
                Value = s;
            }

            public float Value;
        }

        public FloatCurve()
        {
            ComponentCount = 1;
            Frames = new List<Frame>();
        }

        public override float GetDeviation(int p, int q, int m)
        {
            // Measures frame m against the line from frame p to frame q, interpolated by index
            // rather than time. Values 1 at p=0, 5 at q=4 and 3 at m=1 give a line value of 2 and
            // an error of 1. An m outside p..q, or a q past the last frame, goes to Fail, and 0 is
            // returned if Fail returns.
            if (m < p || m > q)
            {
                App.Globals.Global.Fail("position out of range");
                return 0;
            }

            if (q >= Frames.Count)
            {
                App.Globals.Global.Fail("end " + q + "> framecount " + Frames.Count);
                return 0;
            }


            float sp = ((FloatFrame)Frames[p]).Value + (((FloatFrame)Frames[q]).Value - ((FloatFrame)Frames[p]).Value) * ((m - p) / (float)(q - p));

            float err = System.Math.Abs(((FloatFrame)Frames[m]).Value - sp);
            return err;
        }

        public override void FindMaxDeviation(int i, int startframe, out int wrongestframe, out float e)
        {
            // Both outputs are zero whatever the arguments.
            wrongestframe = 0;
            e = 0;
        }

        public override void ReadStream(byte[] data, int deltaOffset, int dataOffset, int frameCount, StreamType type)
        {
            // attributeSize is 4, 2 or 1 bytes per value. Byte values are scaled to 0..1, so 51
            // reads as 0.2, and times accumulate from the delta bytes starting at the absolute
            // first time.
            int attributeSize = ComponentSizes[(int)type];
            int current = 0;

            float s = 0;

            for (int i = 0; i < frameCount; i++)
            {
                current += data[deltaOffset + i];

                switch (type)
                {
                    case StreamType.ST_BYTE:
                        s = data[dataOffset + i] / 255.0f;
                        break;

                    case StreamType.ST_HALF:
                        s = ReadHalf(data, dataOffset + i * attributeSize);
                        break;

                    case StreamType.ST_FLOAT:
                        s = System.BitConverter.ToSingle(data, dataOffset + i * attributeSize);
                        break;
                }

                FloatFrame frame = new FloatFrame(current, s);
                Frames.Add(frame);
            }
        }

        public override void Reduce(float err)
        {
            // Greedy line fitting by index. From an anchor start, the slope through the next frame
            // is extended while each following frame stays strictly within err. At the first frame
            // outside, a slope aimed at that frame is tried against every frame in between. If
            // they all fit, the new slope is kept and the segment grows; otherwise the interior
            // frames are flagged and end-1 becomes the next anchor.
            float slope = 0;
            int start = 0;
            int end = 1;
            float interpolated = 0;

            if (Frames.Count < 2)
                return;
            slope = (((FloatFrame)Frames[end]).Value - ((FloatFrame)Frames[start]).Value) / (end - start);
            while (end < Frames.Count)
            {
                // Frame start+1 defined the slope, so testing begins one past it.
                end++;
                interpolated = ((FloatFrame)Frames[start]).Value + slope * (end - start);
                while (end < Frames.Count && UnityEngine.Mathf.Abs(((FloatFrame)Frames[end]).Value - interpolated ) < err)
                {
                    end++;
                    interpolated += slope;
                }

                if (end >= Frames.Count)
                    break;

                float nextSlope = (((FloatFrame)Frames[end]).Value - ((FloatFrame)Frames[start]).Value) / (end - start);
                bool thisisfine = true;

                for (int i = start + 1; i < end; i++)
                {
                    float test = ((FloatFrame)Frames[start]).Value + nextSlope * (i - start);
                    if (UnityEngine.Mathf.Abs(((FloatFrame)Frames[i]).Value - test) >= err)
                        thisisfine = false;
                }

                if (thisisfine)
                {
                    slope = nextSlope;
                }
                else
                {
                    // remove all inbetween values
                    for (int i = start + 1; i < end - 1; i++)
                    {
                        // Values 0, 1, 2, 3, 10 with err 0.5: the slope-1 line fails at 10, and
                        // slope 2.5 misses frame 1 by 1.5. Frames 1 and 2 are flagged and frame 3
                        // becomes the anchor, leaving 0, 3, 10.
                        Frames[i].IsRemoved = true;
                    }
                    start = end - 1;
                    end = start + 1;
                    if (end >= Frames.Count)
                        break;

                    // start over again
                    slope = (((FloatFrame)Frames[end]).Value - ((FloatFrame)Frames[start]).Value) / (end - start);
                }

            }
            // Frames after the final anchor fit the last line, so all but the last are flagged;
            // Reduce never flags the first or last frame.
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
            // Each value takes attributeSize bytes at idx + i * attributeSize. Byte encoding
            // clamps value*255 to 0..255 and truncates, so 0.5 is written as 127. idx then
            // advances past the whole stream.
            int attributeSize = ComponentSizes[(int)type];
            byte[] bytes = new byte[attributeSize];

            for (int i = 0; i < Frames.Count; i++)
            {
                switch (type)
                {
                    case StreamType.ST_BYTE:
                        bytes[0] = (byte)UnityEngine.Mathf.Clamp(((FloatFrame)Frames[i]).Value * 255, 0, 255);
                        break;

                    case StreamType.ST_HALF:
						bytes = WriteHalf(((FloatFrame)Frames[i]).Value);
                        break;

                    case StreamType.ST_FLOAT:
                        bytes = System.BitConverter.GetBytes(((FloatFrame)Frames[i]).Value);
                        break;
                }

                for (int j = 0; j < attributeSize; j++)
                {
					data[idx + i * attributeSize + j] = bytes[j];
                }
            }
            idx = idx + Frames.Count * attributeSize;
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
                    App.Globals.Global.LogErrorMessage("delta[" + i + "] > 255 : " + delta, null);
                data[idx + i] = (byte)delta;
            }
            idx = idx + Frames.Count;
        }

        public void AddFrame(int n, float s)
        {
            FloatFrame _newframe = new FloatFrame(n, s);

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

        public void ConvertToDeltas() // speedtree: convert to orientation change
        {
            // Runs from the end so each subtraction still sees the original previous value: 1, 3,
            // 6 becomes 0, 2, 3. It needs at least one frame.
            for (int i = Frames.Count - 1; i > 0; i--)
            {
                ((FloatFrame)Frames[i]).Value = ((FloatFrame)Frames[i]).Value - ((FloatFrame)Frames[i - 1]).Value;
            }
            ((FloatFrame)Frames[0]).Value = 0;
        }
		
		public float GetValue( int p )
		{
			return ((FloatFrame)Frames[p]).Value;
		}

        public float Sample(int frame)
        {
            // An exact time returns its frame's value. Before the first frame, prev and next are
            // both 0; after the last, the scan runs out. Either way the edge value is returned.
            // Otherwise the value is interpolated by time: times 2 and 6 with values 1 and 3 give
            // Sample(3) = 1.5.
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
                return ((FloatFrame)Frames[same]).Value;

            if (prev == next || i == Frames.Count)
                return ((FloatFrame)Frames[prev]).Value;

            float result = ((FloatFrame)Frames[prev]).Value + (((FloatFrame)Frames[next]).Value - ((FloatFrame)Frames[prev]).Value) * ((frame - Frames[prev].Time) / (float)(Frames[next].Time - Frames[prev].Time));

            return result;
        }

        //convert into inverse speed
        public void ConvertToInverseSpeed()
        {
            foreach (FloatFrame i in Frames)
            {
                // Values within 0.1 of zero become 0.1 before inversion, losing their sign. So 2
                // becomes 5, and -0.05 becomes 100.
                if (System.Math.Abs(i.Value) < 0.1f)
                    i.Value = 0.1f;

                i.Value = 10 / i.Value; //speedtree: spin property has a large speed multiplier
            }
        }

        public string FormatFrame(int p)
        {
            // Uses five decimals and turns periods into commas, so time 12 with value 0.5 prints
            // as 12 0,50000 under a period-decimal culture.
            string o = Frames[p].Time + " " + ((FloatFrame)Frames[p]).Value.ToString("F5"); ;
            o = o.Replace('.', ',');
            return o;
        }
    }
}
