/*
 * Concept type enum with only NONE = -1; others come from casts.
 */
namespace WelmeZa.GameCore
{
    public enum ConceptType
    {
        NONE = -1,
    }
}
