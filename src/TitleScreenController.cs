/*
 * Plays the assigned music clip on the attached AudioSource at startup. Play loads the scene named
 * by firstLevel, and QuitGame exits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleScreenController : MonoBehaviour
{
    // Public

    public AudioClip music;
    public string firstLevel;

    // Private

    private AudioSource audioSource; 

    // MonoBehaviour

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();

        audioSource.clip = music; 
        audioSource.Play();
    }

    // Public methods

    public void Play()
    {
        SceneManager.LoadScene(firstLevel); 
    }

    public void QuitGame()
    {
        Application.Quit(); 
    }
}
