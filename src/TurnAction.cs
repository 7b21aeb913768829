using UnityEngine;

/// <summary>
/// Turn action.
/// It allows a turn action to manage its lifetime and cleans up its states.
/// To use it, create a new class and inherit from TurnAction and override all abstract functions.
/// STATE:
///   - Inactive: Just construction, nothing is initialized.
///   - Active: Action is initialized and can be Updated
///   - Completed: Action had finished, clean up callback will be called before transitioning to Terminated
///    -Terminsated: Action is removed from memory
/// Example:
/// <code>
/// public class WhaleMiniGame : TurnAction
/// {
///     private State state;
///     protected override void OnActivate()
///     {
///         // Init game states vars here
///         state = Tutorial;
///     }
///     protected override bool OnUpdate()
///     {
///         switch(state)
///         {
///         case Tutorial:
///             UpdateTutorial();
///             break;
///         case GamePlay:
///             UpdateGamePlay();
///             break;
///         case GameFinish:
///             UpdateGameFinish();
///             break;
///         case Done:
///             return true;
///         default:
///             break;
///         }
///         return false;
///     }
///     protected override void OnCompleted()
///     {
///         // Clean up badies
///     }
/// }
/// </code>
/// </summary>
public abstract class TurnAction
{
    /// <summary>
    /// Returns the constructor arguments, which allows the action to be recreated later.
    /// </summary>
    public abstract object[] GetInitParams();

    /// <summary>
    /// Inits states, creates new variables
    /// </summary>
    protected abstract void OnActivate();

    /// <summary>
    /// Updates Action, check completion flag
    /// </summary>
    /// <returns><c>true</c>, if updating is done, <c>false</c> otherwise.</returns>
    protected abstract bool OnUpdate();

    /// <summary>
    /// Called when Action ends, cleans up before terminating
    /// We don't want to call OnUpdate() again after being set to terminated
    /// </summary>
    protected abstract void OnCompleted();

    protected TurnAction()
    {
    }

    /// <summary>
    /// Action state.
    /// </summary>
    private enum State
    {
        Inactive,
        Active,     
        Completed,  
        Terminated
    }
    /// <summary>
    /// The default value is Inactive, so the first Update call activates the action.
    /// </summary>
    private State _state;

    /// <summary>
    /// Update this instance.
    /// </summary>
    public void Update()
    {
        switch (_state)
        {
        case State.Inactive:
            UpdateInactive();
            break;
        case State.Active:
            UpdateActive();
            break;
        case State.Completed:
            UpdateCompleted();
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Kills/Terminate Action.
    /// If action is Active, executes clean up first
    /// </summary>
    public void Kill()
    {
        // Killing an action that was never activated skips OnCompleted, because nothing was set
        // up, and so does one already terminated, whose OnCompleted has run.
        if (_state != State.Inactive && _state != State.Terminated)
        {
            OnCompleted();
            _state = State.Terminated;
        }
    }

    public bool IsFinished()
    {
        return _state == State.Terminated;
    }

    /// <summary>
    /// Inactive the update.
    /// </summary>
    private void UpdateInactive()
    {
        // OnActivate runs before the state becomes Active, so the first OnUpdate always comes
        // after setup has finished.
        OnActivate();
        _state = State.Active;
    }

    /// <summary>
    /// Must make sure to call UpdateCompleted() before transitioning to Terminated state.
    /// </summary>
    private void UpdateActive()
    {
        if (OnUpdate())
        {
            _state = State.Completed;
        }
    }

    private void UpdateCompleted()
    {
        // Completion runs once. After that the action is Terminated, and Update ignores it from
        // then on.
        OnCompleted();
        _state = State.Terminated;
    }

}
