/*
 * Table cell that shows one wave's state by activating the child marker object that matches it.
 */
using UnityEngine;
using UIKit;

public class WaveInfoItem : UITableViewCell
{

    public Transform fighting;

    public Transform finish;

    public Transform boss;

    public Transform nextOne;

    public Transform nextTwo;

    /// <summary>
    /// Backing value for state; assigning it directly stores the value without switching any
    /// markers.
    /// </summary>
    public WaveState _state;

    public WaveState state { get => _state; 
        set {
            _state = value;
            // Every marker is switched off first, so only the marker for the new state stays
            // active; a value outside the enum leaves all five hidden.
            fighting.gameObject.SetActive(false);
            finish.gameObject.SetActive(false);
            boss.gameObject.SetActive(false);
            nextOne.gameObject.SetActive(false);
            nextTwo.gameObject.SetActive(false);
            switch(_state)
            {
                case WaveState.Fighting:
                    fighting.gameObject.SetActive(true);
                    break;
                case WaveState.Finish:
                    finish.gameObject.SetActive(true);
                    break;
                case WaveState.Boss:
                    boss.gameObject.SetActive(true);
                    break;
                case WaveState.NextOne:
                    nextOne.gameObject.SetActive(true);
                    break;
                case WaveState.NextTwo:
                    nextTwo.gameObject.SetActive(true);
                    break;
            }
        } }

    public enum WaveState
    {
        Fighting,
        Finish,
        Boss,
        NextOne,
        NextTwo
    }
}
