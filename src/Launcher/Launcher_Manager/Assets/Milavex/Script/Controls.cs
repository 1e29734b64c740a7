/*
 * Each frame, checks internet reachability. When offline it shows Mex_Connection and disables the
 * Player and Launcher components; when online it hides that object and re-enables both through
 * Wait, 0.1 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Controls : MonoBehaviour
{
    private Player _player;
    public GameObject Player_Target;

    private Launcher _launcher;
    public GameObject Launcher_Target;

    public GameObject Mex_Connection;

    private void Start()
    {
        _player = Player_Target.GetComponent<Player>();
        _launcher = Launcher_Target.GetComponent<Launcher>();
    }

    private void Update()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Mex_Connection.SetActive(true);
            _player.enabled = false;
            _launcher.enabled = false;
        }
        else
        {
            Mex_Connection.SetActive(false);
            // A fresh Wait coroutine is started on every frame that is online, not only when the
            // connection returns.
            StartCoroutine(Wait());
        }
    }

    IEnumerator Wait()
    {
        yield return new WaitForSeconds(0.1f);
        _player.enabled = true;
        _launcher.enabled = true;
    }
    
}
