/// <summary>
/// The type of MenuManager.agController; the game calls none of its members.
/// </summary>
public class AgnosticController {
}
