/// <summary>
/// Card suits as used in card indexes (index % 4).
/// </summary>
public static class Suit
{
    public const int CLUB = 0;
    public const int DIAMOND = 1;
    public const int HEART = 2;
    public const int SPADE = 3;
}
