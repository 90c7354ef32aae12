/*
 * Drives a panel's show and hide through an Animator. Open and Close set the "Open" bool and zero
 * "ManualTime", then poll until Signal_OnAnimationComplete raises a flag, while OpenInstantly and
 * CloseInstantly jump straight to the end state. viewState records progress: a repeated call
 * during a running animation waits on it, and a call in the other direction ends the first call's
 * wait without firing its finish hook. Disabling mid-animation counts the animation as done, so
 * re-enabling snaps to that state.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Galnefen.Attributes;

namespace Galnefen
{
  [RequireComponent(typeof(Animator))]
  public class OpenCloseView : MonoBehaviour
  {
    [Cached] public Animator animator;
    /// <summary>
    /// Starts at None, which isClosedOrClosing treats as closed but isClosed does not, and which
    /// OnEnable leaves untouched.
    /// </summary>
    public ViewState viewState { get; private set; }
    /// <summary>
    /// Set to Time.frameCount when the view reaches Open; PauseMenuController compares it to skip
    /// cancel input on that same frame.
    /// </summary>
    public int openedOnFrame { get; private set; }

    public bool activateOnOpen;
    public bool deactivateOnClose;

    private static readonly int OpenHash = Animator.StringToHash("Open");
    private static readonly int ManualTimeHash = Animator.StringToHash("ManualTime");

    [NonSerialized] private bool receivedSignal;
    /// <summary>
    /// Set only while Open or OpenInstantly activate the GameObject themselves, so the OnEnable
    /// this triggers does not re-apply the state snap.
    /// </summary>
    [NonSerialized] private bool skipEnableActions;

    public enum ViewState
    {
      None,
      Opening,
      Open,
      Closing,
      Closed
    }

    protected virtual void Awake()
    {
      if(animator == null)
      {
        animator = GetComponent<Animator>();

        if(animator == null)
        {
          throw new Exception($"OpenCloseView \"{name}\" still has a null animator even" +
                              $" after trying to set it in Awake()");
        }
      }
    }

    protected virtual void OnEnable()
    {
      if(skipEnableActions)
      {
        return;
      }
      
      switch(viewState)
      {
        case ViewState.Open:
          OpenInstantly();
          break;
        case ViewState.Closed:
          CloseInstantly();
          break;
      }
    }

    protected virtual void OnDisable()
    {
      switch(viewState)
      {
        case ViewState.Opening:
          viewState = ViewState.Open;
          break;
        case ViewState.Closing:
          viewState = ViewState.Closed;
          break;
      }
    }

    public async Task Open()
    {
      // if already open, do nothing; if opening, wait for it to finish
      if(isOpen)
      {
        return;
      }
      if(isOpening)
      {
        await WaitUntilOpen();
        return;
      }

      OnOpenStart();
      
      if(activateOnOpen)
      {
        skipEnableActions = true;
        gameObject.SetActive(true);
        skipEnableActions = false;
      }
      
      viewState = ViewState.Opening;

      if(animator == null)
      {
        throw new Exception($"OpenCloseView \"{name}\" has a null animator during Open()");
      }
      
      animator.SetBool(OpenHash, true);
      animator.SetFloat(ManualTimeHash, 0f);
      // Cleared after the animator parameters are set, so a completion signal left over from an
      // earlier animation cannot end this wait.
      receivedSignal = false;

      if(activateOnOpen)
      {
        // there's a bug where doing this causes the open animation of included views to play very fast
        // and then they will pop shut after the sub-node animators are Updated
        // however, this doesn't work without it and gets stuck at the starting animation instead
        animator.Update(Time.deltaTime);
      }

      await WaitUntilOpen();

      // make sure we weren't cancelled out by some process
      if(isOpening && receivedSignal)
      {
        // Reached only if nothing changed viewState during the wait and the animation signalled.
        // Otherwise Open returns without recording the frame or calling OnOpenFinish.
        viewState = ViewState.Open;
        openedOnFrame = Time.frameCount;
        
        OnOpenFinish();
      }
    }

    public async Task Close()
    {
      // if already closed, do nothing; if closing, wait for it to finish
      if(isClosed)
      {
        return;
      }
      if(isClosing)
      {
        await WaitUntilClosed();
        return;
      }
      
      OnCloseStart();
      
      viewState = ViewState.Closing;

      animator.SetBool(OpenHash, false);
      animator.SetFloat(ManualTimeHash, 0f);
      receivedSignal = false;

      await WaitUntilClosed();

      // make sure we weren't cancelled out by some process
      if(isClosing && receivedSignal)
      {
        viewState = ViewState.Closed;
        
        OnCloseFinish();
        
        // The GameObject is switched off only after the close has finished, and the OnDisable that
        // follows leaves the Closed state as it is.
        if(deactivateOnClose)
        {
          gameObject.SetActive(false);
        }
      }
    }

    public async Task WaitUntilOpen()
    {
      if(!isOpening)
      {
        return;
      }
      
      try
      {
        // The wait also ends when viewState leaves Opening, for example when Close switches it to
        // Closing. Exceptions go to AsyncUtils.HandleException instead of the awaiting caller.
        await AsyncUtils.WaitUntil(() => receivedSignal || !isOpening);
      }
      catch(Exception e)
      {
        AsyncUtils.HandleException(e);
      }
    }

    public async Task WaitUntilClosed()
    {
      if(!isClosing)
      {
        return;
      }
      
      try
      {
        await AsyncUtils.WaitUntil(() => receivedSignal || !isClosing);
      }
      catch(Exception e)
      {
        AsyncUtils.HandleException(e);
      }
    }

    public void OpenInstantly()
    {
      OnOpenStart();
      
      animator.SetBool(OpenHash, true);
      animator.SetFloat(ManualTimeHash, 1f);
      openedOnFrame = Time.frameCount;

      viewState = ViewState.Open;

      // Activation happens after the state is already Open and is guarded by skipEnableActions, so
      // the view's own OnEnable does not call this method again.
      if(activateOnOpen)
      {
        skipEnableActions = true;
        gameObject.SetActive(true);
        skipEnableActions = false;
      }
      
      OnOpenFinish();
    }

    public void CloseInstantly()
    {
      OnCloseStart();
      
      animator.SetBool(OpenHash, false);
      animator.SetFloat(ManualTimeHash, 1f);

      viewState = ViewState.Closed;

      if(deactivateOnClose)
      {
        gameObject.SetActive(false);
      }
      
      OnCloseFinish();
    }

    public bool isOpening => viewState == ViewState.Opening;
    public bool isClosing => viewState == ViewState.Closing;
    public bool isAnimating => isOpening || isClosing;

    public bool isOpen => viewState == ViewState.Open;
    public bool isClosed => viewState == ViewState.Closed;

    public bool isOpenOrOpening => viewState == ViewState.Open || viewState == ViewState.Opening;
    public bool isClosedOrClosing =>
      viewState == ViewState.Closed || viewState == ViewState.Closing || viewState == ViewState.None;

    public virtual void OnOpenStart()
    {
    }

    public virtual void OnOpenFinish()
    {
    }

    public virtual void OnCloseStart()
    {
    }

    public virtual void OnCloseFinish()
    {
    }

    /// <summary>
    /// Sets the flag that WaitUntilOpen and WaitUntilClosed poll; the flag is cleared again at the
    /// start of each animated Open or Close.
    /// </summary>
    public void Signal_OnAnimationComplete()
    {
      receivedSignal = true;
    }
  }
}
