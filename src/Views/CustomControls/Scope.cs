/*
 * Defines two scopes, DEFAULT valued 0 and INTEGER valued 1.
 */
namespace FileDirect.Views.CustomControls
{
    public enum Scope
    {
        DEFAULT,
        INTEGER,
    }
}
