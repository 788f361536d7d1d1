/*
 * UnityEvent with one int argument; serializable so inspector fields can bind listeners.
 */
using UnityEngine.Events;

[System.Serializable]
public class OneArgEvent : UnityEvent<int>
{
}
