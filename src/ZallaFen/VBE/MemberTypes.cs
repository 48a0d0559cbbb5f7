namespace ZallaFen.VBE
{
    /// <summary>
    /// The access keyword a VBA member is declared with.
    /// </summary>
    public enum MemberAccessibility
    {
        ma_Unknown,
        ma_Public,
        ma_Private,
        ma_Friend
    }

    /// <summary>
    /// The kind of a VBA member: Sub, Function, Property Get/Let/Set, or the default member.
    /// </summary>
    public enum MemberType
    {
        mt_Unknown,
        mt_Sub,
        mt_Function,
        mt_PropertyGetter,
        mt_PropertyLetter,
        mt_PropertySetter,
        mt_Default
    }
}
