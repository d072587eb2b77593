namespace HT_Mate
{
    /// <summary>The kind of a queued transfer; stored as a number in the SyncInfo JSON.</summary>
    public enum BlobSyncType { SyncBlob2Local, SyncClientsTask, SyncHostTask, SyncLocal2blob, SyncBlobFdr2Local, SyncPaper2Local, SyncLocalFdr2blob, DelaySyncFdr2Blob }

    public enum exam_scope_for_blob { teacher }
}
