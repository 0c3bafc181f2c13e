/*
 * Keeps an ordered download queue of DownloadItem objects and re-raises each item's five events
 * through its own events, with the item as sender. Add subscribes to an item and rejects one
 * already in the list; Remove unsubscribes and disposes it, and Clear removes items one by one
 * through Remove. The Move methods reorder the list in place. LoadList rebuilds the queue from the
 * "osd/files/file" nodes of the Settings XML, and SaveList rewrites that subtree and saves it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace OSD.Program
{
  public class DownloadItems : IEnumerable<DownloadItem>, IDisposable
  {
    /// <summary>
    /// The list order is the queue order that the Move methods change and SaveList writes out.
    /// </summary>
    private readonly List<DownloadItem> list;
    private readonly Settings settings;

    public DownloadItems(Settings settings)
    {
      list = new List<DownloadItem>();
      this.settings = settings;
    }

    public int Count
    {
      get { return list.Count; }
    }

    #region event's

    public event EventHandler StatusChanged;

    public event EventHandler DownloadStatusChanged;

    public event EventHandler PositionChanged;

    public event EventHandler DownloadComplete;

    public event EventHandler DownloadFailed;

    #endregion

    #region > (De)Constructor

    public void Dispose()
    {
      // Each item is disposed and the list emptied, but unlike Remove the event handlers are not
      // detached here.
      foreach (var di in list) di.Dispose();
      list.Clear();
    }

    public void ForEach(Action<DownloadItem> action)
    {
      list.ForEach(action);
    }

    /// <summary>
    /// Always removes index 0 until the list is empty, so every item is unsubscribed and disposed.
    /// </summary>
    public void Clear()
    {
      while (Count > 0) Remove(0);
    }

    #endregion

    #region > Operator

    public int IndexOf(DownloadItem item)
    {
      return list.IndexOf(item);
    }
    
    /// <summary>
    /// Both indexes must lie in 0..Count-1; e.g. with three items Move(0, 2) takes the first out,
    /// leaving two, and inserting at 2 puts it last.
    /// </summary>
    public void Move(int from, int to)
    {
      if (from < 0 || from > Count - 1 || to < 0 || to > Count - 1)
        throw new IndexOutOfRangeException();

      var file = this[from];
      list.Remove(this[from]);
      list.Insert(to, file);
    }

    /// <summary>
    /// An item not in the list gives IndexOf -1, which Move rejects with IndexOutOfRangeException.
    /// </summary>
    public void Move(DownloadItem di, int to)
    {
      int from = IndexOf(di);
      Move(from, to);
    }

    public void MoveUp(int index)
    {
      // Index 0 and the -1 of an unknown item both return without moving anything.
      if (index <= 0) return;
      Move(index, index-1);
    }

    public void MoveUp(DownloadItem di)
    {
      MoveUp(IndexOf(di));
    }

    public void MoveDown(int index)
    {
      // For an unknown item (-1) this returns only when the list is empty; otherwise Move throws.
      if (index >= Count - 1) return;
            Move(index, index+1);
    }

    public void MoveDown(DownloadItem di)
    {
      MoveDown(IndexOf(di));
    }

    #endregion

    #region > Events

    public bool Exist(DownloadItem item)
    {
      return list.IndexOf(item) != -1;
    }

    public bool Exist(string url)
    {
      // Matches by ordinal string equality of Url, so differently cased URLs count as different.
      return list.Exists(di => di.Url == url);
    }

    private void OnStatusChanged(object sender, EventArgs e)
    {
      if (StatusChanged != null)
        StatusChanged(sender, e);
    }

    private void OnDownloadStatusChanged(object sender, EventArgs e)
    {
      if (DownloadStatusChanged != null)
        DownloadStatusChanged(sender, e);
    }

    private void OnPositionChanged(object sender, EventArgs e)
    {
      if (PositionChanged != null)
        PositionChanged(sender, e);
    }

    private void OnDownloadComplete(object sender, EventArgs e)
    {
      if (DownloadComplete != null)
        DownloadComplete(sender, e);
    }

    private void OnDownloadFailed(object sender, EventArgs e)
    {
      if (DownloadFailed != null)
        DownloadFailed(sender, e);
    }

    #endregion

    #region > Add/Remove

    public DownloadItem this[int index]
    {
      get { return list[index]; }
    }

    /// <summary>
    /// Each call builds a new DownloadItem, so the same URL can be queued more than once.
    /// </summary>
    public DownloadItem Add(string url)
    {
      return Add(new DownloadItem(url));
    }

    public DownloadItem Add(string url, string password, string newFilename, string description)
    {
      var di = Add(url);
      if (di == null) return null;

      di.Password = password;
      di.NewFilename = newFilename;
      di.Description = description;

      return di;
    }

    public DownloadItem Add(DownloadItem item)
    {
      // A rejected duplicate returns null before subscribing, so no handler is attached twice.
      if (list.IndexOf(item) != -1) return null;

      item.StatusChanged += OnStatusChanged;
      item.DownloadStatusChanged += OnDownloadStatusChanged;
      item.PositionChanged += OnPositionChanged;
      item.DownloadComplete += OnDownloadComplete;
      item.DownloadFailed += OnDownloadFailed;

      list.Add(item);
      return item;
    }

    public void Remove(int item)
    {
      // Only the upper bound is checked here; a negative index is rejected by the list indexer.
      if (item > Count-1)
        throw new IndexOutOfRangeException();
      else
        Remove(list[item]);
    }

    public void Remove(DownloadItem item)
    {
      item.StatusChanged -= OnStatusChanged;
      item.DownloadStatusChanged -= OnDownloadStatusChanged;
      item.PositionChanged -= OnPositionChanged;
      item.DownloadComplete -= OnDownloadComplete;
      item.DownloadFailed -= OnDownloadFailed;

      // The item is disposed before it is taken out of the list.
      item.Dispose();
      list.Remove(item);
    }

    #endregion

    #region > XML

    /// <summary>
    /// Replaces the in-memory queue with the saved one. Entries cleared here are detached and
    /// disposed as in Remove.
    /// </summary>
    public void LoadList()
    {
      Clear();
      XmlNodeList nodeList = settings.getNodes("osd/files/file");
      foreach (XmlNode item in nodeList)
      {
        string status = "";
        // The status is matched in lower case; a missing or unknown value leaves the item Queued.
        if (item.Attributes["status"] != null) status = item.Attributes["status"].Value.ToLower();
        DownloadItemStatus itemStatus;
        switch (status)
        {
          case "downloaded":
            itemStatus = DownloadItemStatus.Downloaded;
            break;
          case "paused":
            itemStatus = DownloadItemStatus.Paused;
            break;
          case "deleted":
            itemStatus = DownloadItemStatus.Deleted;
            break;
          default:
            itemStatus = DownloadItemStatus.Queued;
            break;
        }
        // The url element is expected on every file node; password, new_filename and description
        // are optional and, when absent, keep the item's own defaults.
        DownloadItem di = new DownloadItem(item.SelectSingleNode("url").InnerText, itemStatus);
        if (item.SelectSingleNode("password") != null) di.Password = item.SelectSingleNode("password").InnerText;
        if (item.SelectSingleNode("new_filename") != null) di.NewFilename = item.SelectSingleNode("new_filename").InnerText;
        if (item.SelectSingleNode("description") != null) di.Description = item.SelectSingleNode("description").InnerText;
        // The result of Add is ignored, so an entry that Add rejects is skipped.
        Add(di);
      }
    }

    public void SaveList()
    {
      var nodeList = settings.getNodes("osd/files");
      // The old files element is removed first so the saved queue replaces it instead of being
      // appended to it.
      if (nodeList.Count > 0)
      {
        XmlNode nodeFiles = settings.getNode("osd/files");
        nodeFiles.ParentNode.RemoveChild(nodeFiles);
      }
  
      XmlNode rootNode = settings.getNode("osd").AppendChild(settings.XmlDocument.CreateElement("files"));

      foreach (DownloadItem item in this)
      {
        XmlElement ele = settings.XmlDocument.CreateElement("file");
        // Queued items get no status attribute, which LoadList reads back as Queued.
        switch (item.Status)
        {
          case DownloadItemStatus.Downloaded:
            ele.SetAttribute("status", "downloaded");
            break;
          case DownloadItemStatus.Deleted:
            ele.SetAttribute("status", "deleted");
            break;
          case DownloadItemStatus.Paused:
            ele.SetAttribute("status", "paused");
            break;
        }
        XmlNode fileItem = rootNode.AppendChild(ele);
        fileItem.AppendChild(settings.XmlDocument.CreateElement("url")).InnerText = item.Url;

        // Empty values are not written, so after reloading those properties keep the item's
        // defaults.
        if (item.Password.Length > 0)
          fileItem.AppendChild(settings.XmlDocument.CreateElement("password")).InnerText = item.Password;

        if (item.NewFilename.Length > 0)
          fileItem.AppendChild(settings.XmlDocument.CreateElement("new_filename")).InnerText = item.NewFilename;

        if (item.Description.Length > 0)
          fileItem.AppendChild(settings.XmlDocument.CreateElement("description")).InnerText = item.Description;
      }
     
      // Nothing reaches storage until Settings writes out its XmlDocument here.
      settings.Save();
    }

    #endregion

    #region IEnumerable<DownloadItem> Members

    IEnumerator<DownloadItem> IEnumerable<DownloadItem>.GetEnumerator()
    {
      return list.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    /// <summary>
    /// Non-generic enumeration uses the same list enumerator, so changing the list during a foreach
    /// throws InvalidOperationException.
    /// </summary>
    public System.Collections.IEnumerator GetEnumerator()
    {
      return ((IEnumerable<DownloadItem>)this).GetEnumerator();
    }

    #endregion
  }
}
