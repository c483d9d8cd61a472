/*
 * Serializable login request body: account, password, code and MAC address.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class LogInDto
{
    //account data
    public string account;
    public string password;
    public string code;
    public string macAddress;
}
