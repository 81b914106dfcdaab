/// <summary>
/// Contract for objects that can be hidden normally or by fog of war, with each state readable.
/// </summary>
internal interface IInvisible
{
    void MakeInvisible(bool invisible, bool ignoreCounter = false);
    void MakeFogOfWarInvisible(bool invisible);

    bool isInvisible
    {
        get;
    }

    bool isFogOfWarInvisible
    {
        get;
    }
}
