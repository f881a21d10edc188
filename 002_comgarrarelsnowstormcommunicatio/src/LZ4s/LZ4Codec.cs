using LZ4Codec_ = K4os.Compression.LZ4.LZ4Codec;

namespace LZ4s
{
    /// <summary>
    /// Raw LZ4 blocks, handed on to K4os.Compression.LZ4.
    /// </summary>
    public static class LZ4Codec
    {
        public static int MaximumOutputLength(int inputLength)
        {
            return LZ4Codec_.MaximumOutputSize(inputLength);
        }

        /// <summary>Compresses into <paramref name="output"/>; returns the compressed length.</summary>
        public static int Encode32(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            return LZ4Codec_.Encode(input, inputOffset, inputLength, output, outputOffset, outputLength);
        }

        /// <summary>Decompresses a block whose original length is known.</summary>
        public static byte[] Decode32(byte[] input, int inputOffset, int inputLength, int outputLength)
        {
            var output = new byte[outputLength];
            int decoded = LZ4Codec_.Decode(input, inputOffset, inputLength, output, 0, outputLength);
            if(decoded != outputLength)
            {
                throw new System.IO.InvalidDataException("LZ4 block does not decode to its declared length.");
            }
            return output;
        }
    }
}
