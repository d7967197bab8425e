namespace Zensator.DinoHatchery
{
    /// <summary>
    /// The school grade; its value is the grade, an index of StageInfos and QuestionDatas.
    /// </summary>
    public enum eGrade
    {
        None,
        Es3 = 3,
        Es4,
        Es5,
        Es6,
    }

    public enum eQuizType
    {
        Type1,
        Type2,
    }

    /// <summary>
    /// Int: whole numbers, Vf: fractions, Df: decimals.
    /// </summary>
    public enum eQuestionType
    {
        Int,
        Vf,
        Df,
        Pf,
    }

    /// <summary>
    /// An answer block keeps the default value, None, which is also Comma. The operators' glyphs
    /// are NumberFonts[(int)type + 9].
    /// </summary>
    public enum eSeparatorType
    {
        None,
        Comma = None,
        Add,
        Min,
        Mul,
        Div,
    }

    public enum eBlockType
    {
        None,
        Trap,
        Ice,
        IceNeighbor,
    }
}
