/// <summary>
/// The exit condition of a stage in the labyrinth data.
/// </summary>
public class ExitRequirement {
}
