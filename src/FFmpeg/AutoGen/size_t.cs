/*
 * Wraps one 32-bit unsigned value as a native size type.
 */
namespace FFmpeg.AutoGen
{
    public unsafe struct size_t
    {
        public uint value;
    }
}
