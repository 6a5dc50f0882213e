/// <summary>
/// How SvnWorkingCopy.ApplyChangeSet brings the working copy up to date before a change set.
/// </summary>
public enum UpdateMode
{
    None,
    NoSync,
    Sync,
    Full
}
