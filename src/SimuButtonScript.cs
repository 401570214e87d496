/*
 * Keeps the four simulation buttons in one of three states: stopped shows start only, playing
 * shows pause and stop, and paused shows play and stop. Clicks are forwarded to the
 * SimulationModule when BaseApplication has one, and the buttons change state even when it does
 * not.
 */
using UnityEngine.UI;
using UnityEngine;

public class SimuButtonScript : MonoBehaviour
{
    public UnityEngine.UI.Button startButton;
    public UnityEngine.UI.Button playButton;
    public UnityEngine.UI.Button pauseButton;
    public UnityEngine.UI.Button stopButton;

    public void playOrStartClicked()
    {
        // The buttons switch before Play is requested, whereas stopClicked stops the module first
        // and then switches.
        simuPlaying();
        SimulationModule lSimMod;
        if (BaseApplication.GetModule<SimulationModule>(out lSimMod))
        {
            lSimMod.Play();
        }
    }

    /// <summary>
    /// Calling this alone only changes the buttons and requests nothing from the simulation.
    /// </summary>
    public void simuPlaying()
    {
        startButton.gameObject.SetActive(false);
        playButton.gameObject.SetActive(false);
        pauseButton.gameObject.SetActive(true);
        stopButton.gameObject.SetActive(true);
    }

    public void stopClicked()
    {
        SimulationModule lSimMod;
        if (BaseApplication.GetModule<SimulationModule>(out lSimMod))
        {
            lSimMod.Stop();
        }
        simuStopped();
    }
    
    public void simuStopped()
    {
        startButton.gameObject.SetActive(true);
        playButton.gameObject.SetActive(false);
        pauseButton.gameObject.SetActive(false);
        stopButton.gameObject.SetActive(false);
    }

    public void pauseClicked()
    {
        simuPaused();
        SimulationModule lSimMod;
        if (BaseApplication.GetModule<SimulationModule>(out lSimMod))
        {
            lSimMod.Pause();
        }
    }

    public void simuPaused()
    {
        startButton.gameObject.SetActive(false);
        playButton.gameObject.SetActive(true);
        pauseButton.gameObject.SetActive(false);
        stopButton.gameObject.SetActive(true);
    }
}
