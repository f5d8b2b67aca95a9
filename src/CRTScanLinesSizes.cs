/// <summary>
/// Scan-line sizes, powers of two from 32 to 2048, each valued at its number.
/// </summary>
public enum CRTScanLinesSizes
{
    S32 = 32,
    S64 = 64,
    S128 = 128,
    S256 = 256,
    S512 = 512,
    S1024 = 1024,
    S2048 = 2048
}
