/*
 * Implements a two-state toggle. Each button click flips State, and setting MyState applies the
 * new state: it shows or hides ShowOrHideGa, switches the listed input fields between plain text
 * and password masking, and swaps the sprite.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace BraroNia.Services.Accounts.Utils.UI
{
    public class UITrick : MonoBehaviour
    {
        public enum State
        {
            Unclick,
            Clicked
        }

        public Sprite            UnClickSprite;
        public Sprite            ClickSprite;
        public GameObject        ShowOrHideGa;
        public InputField[]      ClearOrCipherInputField;
        public Button            button;
        public Image             SpriteImage;
        private State            _state;

        public State MyState
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                // Every assignment reapplies the visuals, even when the value has not changed.
                HandleState(_state);
            }
        }

        void Awake()
        {
            button.onClick.AddListener(HandleTrick);
        }

        /// <summary>
        /// Only the sprite is reset here; _state, ShowOrHideGa and the input fields keep their last
        /// state.
        /// </summary>
        private void OnDisable()
        {
            if(SpriteImage)
            {
                SpriteImage.sprite = UnClickSprite;
            }
        }

        void HandleTrick()
        {
            switch(_state)
            {
            case State.Unclick:
                MyState = State.Clicked;
                break;
            case State.Clicked:
                MyState = State.Unclick;
                break;
            }
        }

        void HandleState(State state)
        {
            if(ShowOrHideGa)
            {
                ShowOrHideGa.SetActive(state == State.Clicked);
            }
            if(ClearOrCipherInputField.Length > 0)
            {
                foreach(var input in ClearOrCipherInputField)
                {
                    input.contentType = state == State.Clicked ?
                        InputField.ContentType.Standard :
                        InputField.ContentType.Password;
                    // ForceLabelUpdate redraws the field right away, so the masking change shows
                    // without waiting for new input.
                    input.ForceLabelUpdate();
                }
            }
            if(SpriteImage)
            {
                SpriteImage.sprite = state == State.Clicked ? ClickSprite : UnClickSprite;
            }
        }
    }
}
