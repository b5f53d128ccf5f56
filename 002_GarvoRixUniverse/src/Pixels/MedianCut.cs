/*
 * Reduces a list of colours to at most count representative colours by median cut. Palette clamps
 * every colour into 0..1 and starts with one Box spanning the whole array. It then repeatedly cuts
 * the box that Widest scores highest until there are count boxes or none can be cut, and each
 * box's mean becomes a palette entry. All boxes share one array: Split sorts only its own slice in
 * place and the two halves are adjacent slices, so boxes never overlap and together always cover
 * every item.
 */
namespace GarvoRix.Universe.Pixels;

/// <summary>
/// Median cut palette extraction.
/// </summary>
public static class MedianCut
{
    public static Rgb[] Palette(IReadOnlyList<Rgb> colours, int count)
    {
        ArgumentNullException.ThrowIfNull(colours);
        ArgumentOutOfRangeException.ThrowIfLessThan(count, 1);

        // An empty input gives an empty palette rather than one entry, since a box of zero items
        // would have no mean.
        if (colours.Count == 0)
        {
            return [];
        }

        // Clamping is needed by Box.Of, whose channel minimum and maximum start at 1 and 0 and so
        // only hold for values in 0..1.
        var items = colours.Select(Clamp).ToArray();
        var boxes = new List<Box> { Box.Of(items, 0, items.Length) };

        while (boxes.Count < count)
        {
            var widest = Widest(boxes);
            // When no box has any spread left, the palette stops short: a list of one repeated
            // colour returns a single entry whatever count asks for.
            if (widest is null)
            {
                break;
            }

            // The lower half replaces the box in place and the upper half is appended, so the list
            // grows by one per cut.
            var (lower, upper) = boxes[widest.Value].Split(items);
            boxes[widest.Value] = lower;
            boxes.Add(upper);
        }

        return boxes.Select(box => box.Mean(items)).ToArray();
    }

    /// <summary>The wide, heavily used box worth cutting next; null when none can split.</summary>
    private static int? Widest(List<Box> boxes)
    {
        int? best = null;
        var bestScore = 0.0;
        for (var index = 0; index < boxes.Count; index++)
        {
            // Spread is weighted by the square root of the population: a box with range 0.5 and 16
            // colours scores 2.0 and is cut before one with range 0.8 and 4 colours, which scores
            // 1.6. A box with zero range scores 0 and is never picked, because only scores above 0
            // count.
            var score = boxes[index].Range * Math.Sqrt(boxes[index].Count);
            if (score > bestScore)
            {
                best = index;
                bestScore = score;
            }
        }

        return best;
    }

    private static Rgb Clamp(Rgb c) =>
        new(Math.Clamp(c.R, 0f, 1f), Math.Clamp(c.G, 0f, 1f), Math.Clamp(c.B, 0f, 1f));

    private readonly record struct Box(int Start, int Count, int Channel, float Range)
    {
        public static Box Of(Rgb[] items, int start, int count)
        {
            float[] low = [1f, 1f, 1f];
            float[] high = [0f, 0f, 0f];
            for (var index = start; index < start + count; index++)
            {
                for (var ch = 0; ch < 3; ch++)
                {
                    var value = ChannelOf(items[index], ch);
                    low[ch] = Math.Min(low[ch], value);
                    high[ch] = Math.Max(high[ch], value);
                }
            }

            // On a tie the earlier channel wins, red before green before blue.
            var widest = 0;
            for (var ch = 1; ch < 3; ch++)
            {
                if (high[ch] - low[ch] > high[widest] - low[widest])
                {
                    widest = ch;
                }
            }

            return new Box(start, count, widest, Math.Max(0f, high[widest] - low[widest]));
        }

        public (Box Lower, Box Upper) Split(Rgb[] items)
        {
            var channel = Channel;
            // The sort reorders only this box's slice of the shared array, which is why each half
            // can be described by a start and a count alone.
            Array.Sort(items, Start, Count, Comparer<Rgb>.Create((a, b) => Compare(a, b, channel)));

            // Cut near the middle, on a boundary between two different colours.
            var median = CutNear(items, Count / 2);
            return (Of(items, Start, median), Of(items, Start + median, Count - median));
        }

        /// <summary>
        /// Searches outwards from the middle, trying median minus and then plus each distance, for
        /// the first index whose colour differs from the one before it. Offsets stay within
        /// 1..Count-1, so neither half is empty; a box picked by Widest has a nonzero range and so
        /// always has such a boundary. With Count 6 it tries 3, then 2 and 4, then 1 and 5.
        /// </summary>
        private int CutNear(Rgb[] items, int median)
        {
            for (var distance = 0; distance < Count; distance++)
            {
                foreach (var offset in new[] { median - distance, median + distance })
                {
                    if (offset > 0 && offset < Count && items[Start + offset - 1] != items[Start + offset])
                    {
                        return offset;
                    }
                }
            }

            return median;
        }

        public Rgb Mean(Rgb[] items)
        {
            double r = 0;
            double g = 0;
            double b = 0;
            for (var index = Start; index < Start + Count; index++)
            {
                r += items[index].R;
                g += items[index].G;
                b += items[index].B;
            }

            // Count is at least one here, because Palette returns early on empty input and CutNear
            // never makes an empty half.
            return new Rgb((float)(r / Count), (float)(g / Count), (float)(b / Count));
        }

        private static int Compare(Rgb a, Rgb b, int channel)
        {
            var bySplitChannel = ChannelOf(a, channel).CompareTo(ChannelOf(b, channel));
            if (bySplitChannel != 0)
            {
                return bySplitChannel;
            }

            // Tie-break across every channel, so the sort does not depend on
            // the input order.
            var byRed = a.R.CompareTo(b.R);
            if (byRed != 0)
            {
                return byRed;
            }

            var byGreen = a.G.CompareTo(b.G);
            return byGreen != 0 ? byGreen : a.B.CompareTo(b.B);
        }

        private static float ChannelOf(Rgb c, int channel) => channel switch
        {
            0 => c.R,
            1 => c.G,
            _ => c.B,
        };
    }
}
