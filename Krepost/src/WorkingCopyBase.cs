using System;
using System.Collections.ObjectModel;
using SharpSvn;

/// <summary>
/// The Subversion side of a job: the repository URL and a client that works as the given user.
/// The client library carries its own Subversion, so the path of the svn client chosen on the
/// settings page is not used to reach the repository.
/// </summary>
public abstract class WorkingCopyBase
{
    protected readonly SvnClient _client;
    /// <summary>
    /// The repository URL.
    /// </summary>
    protected readonly string repositoryRootUrl;
    /// <summary>
    /// The folder of the revision files that RecordRevision writes; nothing sets it.
    /// </summary>
    protected string globalPath;

    protected WorkingCopyBase(string svnClientPath, string repositoryUrl, string userName)
    {
        this.repositoryRootUrl = repositoryUrl;
        this._client = new SvnClient();
        this._client.Authentication.DefaultCredentials = new FixedCredentials(userName, string.Empty);
    }

    /// <summary>
    /// The repository URL with its trailing '/', the prefix of every listed entry's URI.
    /// </summary>
    public Uri RepositoryRootUri
    {
        get { return new Uri(ChangeMerger.CombineUri(this.repositoryRootUrl, string.Empty)); }
    }

    /// <summary>
    /// The entries of one repository folder, given relative to the repository URL.
    /// </summary>
    public Collection<SvnListEventArgs> SvnList(string relativePath)
    {
        Collection<SvnListEventArgs> entries;
        this._client.GetList(new Uri(ChangeMerger.CombineUri(this.repositoryRootUrl, relativePath)), out entries);
        return entries;
    }
}
