/*
 * Holds the wave rules read from an XML asset: interval lists giving formulas for wave power, the
 * pause after each wave and group delays, plus the group definitions that may appear in each wave.
 * Intervals are one-based in the XML and stored zero-based, with an end of -1 meaning open-ended.
 * PickInverval finds the interval for a wave, and GetGroupDelay and the wave delay methods
 * evaluate formulas through one shared MathParser whose N parameter GetGroupDelay sets. Load must
 * run first, since it also fills the cumulative delays.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

/// <summary>
/// CLASS FOR USE INSIDE WAVECONTROLLER!
/// </summary>
[System.Serializable]
public class WavesInfo
{

    /// <summary>
    /// A zero-based wave range [start, end] and the formula for waves in it; group intervals leave
    /// expr unset.
    /// </summary>
    public class Interval
    {
        public int start;
        public int end;

        public string expr;
    }

    public class Group
    {
        public string groupName;

        /// <summary>
        /// power is what the group costs against the wave budget; delay is read from
        /// monsterSpawnDelay.
        /// </summary>
        public int power;
        public float delay;
        public int cost;
        public string bossName;

        public float healthMultiply = 1f;
        public float damageMultiply = 1f;

        public List<string> enemies = new List<string>();
        public List<Interval> intervals = new List<Interval>();
    }

    public List<Interval> powerIntervals = new List<Interval>();
    public List<Interval> delayIntervals = new List<Interval>();
    public List<Interval> groupDelayIntervals = new List<Interval>();
    public List<Group> groups = new List<Group>();
    /// <summary>
    /// delays[k] is the total delay from the first wave through wave k.
    /// </summary>
    public List<float> delays = new List<float>();

    /// <summary>
    /// Load all info from xml textAsset
    /// </summary>
    public void Load(TextAsset loadFrom)
    {
        // init xml doc
        XmlDocument doc = new XmlDocument();
        doc.Load(new System.IO.StringReader(loadFrom.text));

        // load main intervals (size of wave)
        XmlNodeList nodes = doc.SelectNodes("ROOT/WAVE_POWER_INTERVALS/interval");
        for (int i = 0; i < nodes.Count; i++)
        {
            Interval interval = new Interval();

            var node = nodes[i];
            // XML numbers are one-based; an end of 0 becomes -1, the open-ended marker.
            interval.start = System.Convert.ToInt32(node.Attributes["start"].Value) - 1;
            interval.end = System.Convert.ToInt32(node.Attributes["end"].Value) - 1;
            interval.expr = node.Attributes["data"].Value;

            powerIntervals.Add(interval);
        }

        // load delay after wave (for checking)
        nodes = doc.SelectNodes("ROOT/WAVE_DELAY_INTERVALS/interval");
        for (int i = 0; i < nodes.Count; i++)
        {
            Interval interval = new Interval();

            var node = nodes[i];
            interval.start = System.Convert.ToInt32(node.Attributes["start"].Value) - 1;
            interval.end = System.Convert.ToInt32(node.Attributes["end"].Value) - 1;
            interval.expr = node.Attributes["data"].Value;

            delayIntervals.Add(interval);
        }

        // load group delay (xml explaination)
        nodes = doc.SelectNodes("ROOT/GROUP_DELAY_INTERVALS/interval");
        for (int i = 0; i < nodes.Count; i++)
        {
            Interval interval = new Interval();

            var node = nodes[i];
            interval.start = System.Convert.ToInt32(node.Attributes["start"].Value) - 1;
            interval.end = System.Convert.ToInt32(node.Attributes["end"].Value) - 1;
            interval.expr = node.Attributes["data"].Value;

            groupDelayIntervals.Add(interval);
        }

        // load all groups
        nodes = doc.SelectNodes("ROOT/GROUPS/GROUP");
        for (int i = 0; i < nodes.Count; i++)
        {
            Group group = new Group();

            XmlNode node = nodes[i];
            group.power = System.Convert.ToInt32(node.Attributes["power"].Value);

            if (node.Attributes["healthMultiply"] != null)
                group.healthMultiply = System.Convert.ToSingle(node.Attributes["healthMultiply"].Value, System.Globalization.CultureInfo.InvariantCulture);

            if (node.Attributes["damageMultiply"] != null)
                group.damageMultiply = System.Convert.ToSingle(node.Attributes["damageMultiply"].Value, System.Globalization.CultureInfo.InvariantCulture);

            // Without monsterSpawnDelay, the group's monsters spawn together.
            group.delay = 0;
            if (node.Attributes["monsterSpawnDelay"] != null)
                group.delay = System.Convert.ToSingle(node.Attributes["monsterSpawnDelay"].Value, System.Globalization.CultureInfo.InvariantCulture);

            XmlNodeList nodes2 = node.SelectNodes("MONSTERS/monster");
            for (int j = 0; j < nodes2.Count; j++)
            {
                XmlNode node2 = nodes2[j];
                group.enemies.Add(node2.Attributes["name"].Value);
            }

            XmlNodeList nodes3 = node.SelectNodes("INTERVALS/interval");
            for (int j = 0; j < nodes3.Count; j++)
            {
                Interval interval = new Interval();

                XmlNode node3 = nodes3[j];
                interval.start = System.Convert.ToInt32(node3.Attributes["start"].Value) - 1;
                interval.end = System.Convert.ToInt32(node3.Attributes["end"].Value) - 1;

                group.intervals.Add(interval);
            }

            groups.Add(group);
        }

        InitDelays();
    }

    /// <summary>
    /// Get interval of wave
    /// </summary>
    public Interval PickInverval(List<Interval> list, int wave)
    {
        // Returns the first interval, in XML order, whose start is at or below wave and whose end
        // is at or above it or open. XML start 5 and end 0 become 4 to -1, which covers wave index
        // 4 onward. Null means no interval covers the wave.
        for (int i = 0; i < list.Count; i++)
        {
            if (wave >= list[i].start)
            {
                if (wave <= list[i].end || list[i].end == -1)
                    return list[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Find delay time for group
    /// </summary>
    public float GetGroupDelay(int groupIndex, int wave)
    {
        // The expression is a list of value#count tokens separated by spaces: each token adds its
        // value to the running delay and covers count groups, and after the last token the list
        // starts over. For 2#3 5#1, groups 0 to 2 get 2, group 3 gets 7 and group 4 gets 9.
        var pi = PickInverval(groupDelayIntervals, wave);

        // N is set to wave as passed here; GetWaveDelay later uses the same parser.
        parserDict[MathFunctions.Parameters.N] = wave;
        parser.Parameters = parserDict;

        int lastIndex = 0;
        int lastGroupIndex = 0;
        float lastValue = 0;
        while (true)
        {
            // Each token must contain '#'; the text before it is the value formula and the text up
            // to the next space is the count formula.
            int sharpIndex = pi.expr.IndexOf('#', lastIndex);
            string s = pi.expr.Substring(lastIndex, sharpIndex - lastIndex);
            lastValue += decimal.ToSingle(parser.Calculate(s));

            int spaceIndex = pi.expr.IndexOf(' ', sharpIndex + 1);

            // get number after '#'
            if (spaceIndex == -1)
                s = pi.expr.Substring(sharpIndex + 1);
            else
                s = pi.expr.Substring(sharpIndex + 1, spaceIndex - sharpIndex - 1);

            int num = decimal.ToInt32(parser.Calculate(s));

            lastGroupIndex += num;
            if (lastGroupIndex > groupIndex)
                return lastValue;

            if (spaceIndex == -1)
                lastIndex = 0;
            else
                lastIndex = spaceIndex;
        }
    }

    /// <summary>
    /// Init delays of every wave for calculations
    /// </summary>
    void InitDelays()
    {
        // Builds the cumulative delays for waves covered by closed intervals, stopping at the
        // first uncovered wave or after the first wave of the first open interval.
        int i = 0;

        float lastValue = 0;
        while (true)
        {
            Interval pi = PickInverval(delayIntervals, i);
            float value = GetWaveDelay(i++);
            if (value == float.MaxValue)
                break;

            lastValue += value;
            delays.Add(lastValue);

            // An open-ended interval covers every later wave; those are added on demand in GetDelayTo.
            if (pi.end == -1)
                break;
        }
    }

    /// <summary>
    /// Get delay time to specified wave
    /// </summary>
    public float GetDelayTo(int wave)
    {
        // Extends the running totals on demand: if every wave delay is 10, delays holds 10, 20, 30
        // and GetDelayTo(2) returns 30.
        while (delays.Count <= wave)
        {
            float value = GetWaveDelay(delays.Count);
            if (value == float.MaxValue)
                break;
            delays.Add((delays.Count > 0 ? delays[delays.Count - 1] : 0f) + value);
        }
        return delays[wave];
    }

    float GetWaveDelay(int wave)
    {
        // float.MaxValue marks a wave that no delay interval covers, and callers stop on it.
        Interval pi = PickInverval(delayIntervals, wave);
        if (pi == null)
            return float.MaxValue;

        return decimal.ToSingle(parser.Calculate(pi.expr));
    }


    MathFunctions.MathParser parser = new MathFunctions.MathParser();
    Dictionary<MathFunctions.Parameters, decimal> parserDict = new Dictionary<MathFunctions.Parameters, decimal>();
}
