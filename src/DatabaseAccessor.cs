/*
 * Backs up the shared chat log to Firebase Realtime Database on a throttled schedule. Init must
 * run first. It creates the check-in timer, starts the Firebase dependency check and keeps the
 * object across scene loads. Callers mark changes with LogNewData. Once the timer allows, Update
 * uploads the game-state chat history under the session ID, then resets both the timer and the
 * flag.
 */
using Firebase;
using Firebase.Database;
using UnityEngine;
using Mirror;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using System;
using static UnityEngine.Networking.UnityWebRequest;
using UnityEngine.Networking;

public class DatabaseAccessor : NetworkBehaviour
{
    private FirebaseApp app;
    public bool ready;
    public int secondsToCheckIn = 15;
    public List<ChatEntry> chatLog;
    [SerializeField]
    private bool isModerator;
    public bool hasNewData;

    public FixedTimeCheckIn timeToUpload;


    public void Init(){
        Debug.Log("Starting Database");
        timeToUpload = new FixedTimeCheckIn(this.secondsToCheckIn);
        ConnectToFirebase();
        DontDestroyOnLoad(this);
    }

    void Update(){
        // Both conditions must hold, so changes made within one interval are batched into a single
        // upload, and the timer is only queried when data is pending.
        if(hasNewData && timeToUpload.ShouldCheckIn()){
            Debug.Log("Here");
            UploadGameState(GameStateInterface.instance.chatLogHistory.ToList(),GameStateInterface.instance.sessionID);
            timeToUpload.Reset();
            hasNewData = false;
        }
    }


    async void ConnectToFirebase()
    {
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            var dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)    
            {
                app = FirebaseApp.DefaultInstance;
            }
            else
            {
                UnityEngine.Debug.LogError(System.String.Format(
                    "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }
        });

        // This logs as soon as the continuation is scheduled, before the dependency check finishes
        // and whatever its outcome.
        Debug.Log("Firebase initialized successfully.");
    }

    public async void UploadGameState(List<ChatEntry> chatLog, string sessionID){
        Debug.Log("Uploading Game State");
        string chatLogJson = JsonConvert.SerializeObject(chatLog);
        // Overwrites the whole ChatLog node at HyperChat/sessionID with the serialized list.
        await FirebaseDatabase.DefaultInstance.RootReference
        .Child("HyperChat").Child(sessionID).Child("ChatLog").SetRawJsonValueAsync(chatLogJson);
        Debug.Log("Finished Chat Log Backup: "+sessionID);
    }

    //If there are any new changes set hasNewData to true
    public void LogNewData(){
        hasNewData = true;
    }

}
