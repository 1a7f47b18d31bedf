using UnityEngine;

public class OpenURL : MonoBehaviour {

  /// <summary>
  /// Opened through Application.OpenURL when the button calls gotoWebsite.
  /// </summary>
  public string url; // only for button from WebGL to HTML page currently

  public void gotoWebsite() {
    Application.OpenURL(url);
  }

}
