namespace GarvoRix.Core.Run;

/// <summary>
/// The step an acknowledgement took in the run's flow.
/// </summary>
public enum RunFlowStep
{
    /// <summary>Nothing was waiting; the flow is unchanged.</summary>
    None,

    /// <summary>The result panel was shown.</summary>
    PanelShown,

    /// <summary>The run continued to the next universe.</summary>
    Continued,

    /// <summary>The universe was retried.</summary>
    Retried,

    /// <summary>The run ended and the game went back to the menu.</summary>
    BackToMenu,
}
