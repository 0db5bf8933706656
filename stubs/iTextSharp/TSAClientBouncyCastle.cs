// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: ITSAClient and TSAClientBouncyCastle (the package spells them ITsaClient and TsaClientBouncyCastle).
namespace iTextSharp.text.pdf.security
{
    /// <summary>A time stamp authority client, under iTextSharp 5's name.</summary>
    public interface ITSAClient : ITsaClient
    {
    }

    /// <summary>The package's RFC 3161 client, under iTextSharp 5's name.</summary>
    public class TSAClientBouncyCastle : TsaClientBouncyCastle, ITSAClient
    {
        public TSAClientBouncyCastle(string url) : base(url)
        {
        }
    }
}
