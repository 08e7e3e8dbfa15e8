/*
 * Builds the Player action map in code, creating each action with its binding and giving Move a
 * composite of two key sets. Enable, Disable and Dispose all go through All, which lists the eight
 * actions anew on every call. Dispose only disables the actions and keeps them.
 */
using System;
using UnityEngine.InputSystem;

/// <summary>
/// The Player action map of the project's input actions asset: WASD/arrows move, LMB attacks, RMB
/// casts the active skill, Left Shift sprints, Space dashes, Esc pauses, E interacts, Tab opens skills.
/// </summary>
public sealed class InputSystem_Actions : IDisposable
{
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable() => Player.Enable();
    public void Disable() => Player.Disable();
    public void Dispose() => Player.Disable();

    public sealed class PlayerActions
    {
        public InputAction Move { get; } = new InputAction("Move", InputActionType.Value);
        public InputAction Attack { get; } = new InputAction("Attack", InputActionType.Button, "<Mouse>/leftButton");
        public InputAction Sprint { get; } = new InputAction("Sprint", InputActionType.Button, "<Keyboard>/leftShift");
        public InputAction Dash { get; } = new InputAction("Dash", InputActionType.Button, "<Keyboard>/space");
        public InputAction Pause { get; } = new InputAction("Pause", InputActionType.Button, "<Keyboard>/escape");
        public InputAction Interact { get; } = new InputAction("Interact", InputActionType.Button, "<Keyboard>/e");
        public InputAction BuySkill { get; } = new InputAction("BuySkill", InputActionType.Button, "<Keyboard>/tab");
        public InputAction Skill { get; } = new InputAction("Skill", InputActionType.Button, "<Mouse>/rightButton");

        public PlayerActions()
        {
            // Each direction is bound twice, once to WASD and once to the arrows, so either set
            // moves and both may be mixed, as with W plus the right arrow.
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d")
                .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
        }

        /// <summary>
        /// An action property that is not listed here is never enabled or disabled by the map.
        /// </summary>
        InputAction[] All => new[] { Move, Attack, Sprint, Dash, Pause, Interact, BuySkill, Skill };

        public void Enable()
        {
            foreach (var a in All) a.Enable();
        }

        public void Disable()
        {
            foreach (var a in All) a.Disable();
        }
    }
}
