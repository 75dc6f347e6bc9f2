/*
 * Exposes the build number, milestone and public flag through a private IBuildInfo that the static
 * constructor picks once.
 */
namespace Daltetia.Host {

  public static class BuildInfo {
    static readonly IBuildInfo _buildInfo;

    static BuildInfo() {
      _buildInfo = new ExternalBuildInfo();
    }

    public static string BuildNo {
      get { return _buildInfo.BuildNo; }
    }

    public static bool IsPublic {
      get { return _buildInfo.IsPublic; }
    }

    public static string MileStone {
      get { return _buildInfo.MileStone; }
    }

    private class InternalBuildInfo : IBuildInfo {
      public bool IsPublic {
        get { return false; }
      }

      public string BuildNo {
        get { return "0.2.15.1"; }
      }
      public string MileStone {
        get { return "Dev Release For testing"; }
      }
    }

    private class ExternalBuildInfo : IBuildInfo {
      public bool IsPublic {
        get { return true; }
      }

      public string BuildNo {
        get { return "0.2.20.0"; }
      }

      public string MileStone {
        get { return "Beta Release"; }
      }
    }

    private interface IBuildInfo {
      bool IsPublic { get; }
      string BuildNo { get; }
      string MileStone { get; }
    }
  }
}
