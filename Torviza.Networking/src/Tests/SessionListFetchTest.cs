/*
 * When the fetchNow checkbox is ticked, fetches the worldwide session list and logs each session
 * id once the asynchronous fetch completes.
 */
using UnityEngine;



namespace Torviza.Networking.Tests {
    public class SessionListFetchTest : MonoBehaviour {
        [SerializeField] bool fetchNow;
        
        void Update() {
            if (fetchNow) {
                fetchNow = false;

                var fetch = Network.Service.FetchSessionList(Region.Worldwide, false).GetAwaiter();

                // The continuation runs after completion, so GetResult inside it does not wait; a
                // null result logs 0 sessions and returns.
                fetch.OnCompleted(() => {
                                        NetworkSessionId[] sessions = fetch.GetResult();

                                        int numSessions = (sessions != null) ? sessions.Length : 0;
                                        Debug.Log($"Fetched session list ({numSessions} found)");

                                        if (sessions == null) return;

                                        for (int i=0; i<numSessions; i++)
                                            Debug.Log($"\t[{i}] Id:{sessions[i].ToString()}");
                                    });
            }
        }
    }
}
