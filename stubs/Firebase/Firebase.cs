// Stand-in for Firebase (FirebaseApp and the Realtime Database): each value set is written as JSON
// to <root>/<path>.json, the root from FIREBASE_DATABASE_DIR (default firebase-data).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        // A local folder needs nothing installed.
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference RootReference =>
            new DatabaseReference(Environment.GetEnvironmentVariable("FIREBASE_DATABASE_DIR") ?? "firebase-data");
    }

    public class DatabaseReference
    {
        readonly string path;

        internal DatabaseReference(string path) => this.path = path;

        public DatabaseReference Child(string pathString) => new DatabaseReference(Path.Combine(path, pathString));

        public Task SetRawJsonValueAsync(string jsonValue)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path + ".json", jsonValue);
            return Task.CompletedTask;
        }
    }
}
