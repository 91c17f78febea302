// Stand-in for java.time.Instant (Java class library), over System.DateTimeOffset
namespace java.time
{
    public sealed class Instant : java.lang.Object
    {
        readonly long millis;
        Instant(long ms) { millis = ms; }
        public static Instant now() => new(java.lang.System.currentTimeMillis());
        public static Instant ofEpochMilli(long ms) => new(ms);
        public long toEpochMilli() => millis;
        public override bool equals(object o) => o is Instant i && i.millis == millis;
        public override int hashCode() => (int)(millis ^ (long)((ulong)millis >> 32));
        /// <summary>
        /// Always three fraction digits; Java drops a zero fraction.
        /// </summary>
        public override string toString() => global::System.DateTimeOffset.FromUnixTimeMilliseconds(millis).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", global::System.Globalization.CultureInfo.InvariantCulture);
    }
}
