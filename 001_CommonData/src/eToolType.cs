/*
 * Tool kinds numbered in declaration order: SCM is zero, MUC one and AMM two.
 */
namespace CommonData
{
    public enum eToolType : int
    {
        SCM,
        MUC,
        AMM
    }
}
