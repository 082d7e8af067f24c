/*
 * Selects whether CreateCommandButton sets BeginGroup on a new button so it starts a new group.
 */
namespace TypeMock.AddIn.Infrastructure.ShellConfigItems
{
    public enum ButtonVisuals
    {
        StartsNewGroup,
        None
    }
}
