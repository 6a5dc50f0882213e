/// <summary>
/// Hands out the program's hidden strings by id. None is decoded here: every id gives the empty
/// string, and what is built from a hidden string comes out as that makes it.
/// </summary>
public static class StringDecoder
{
    public static string DecodeString(int id)
    {
        return string.Empty;
    }
}
