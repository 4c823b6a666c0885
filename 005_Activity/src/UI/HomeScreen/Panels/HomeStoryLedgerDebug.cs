/*
 * Shows a live table of the home screen's tile stories on a separate overlay canvas. The canvas is
 * built the first time it is shown, and its label is rewritten every frame while it is visible.
 * Visibility follows the DebugHelper found when the component is enabled, and also needs a
 * director. Each frame, Draw rebuilds one reused StringBuilder with a header plus one rich-text
 * row per non-null view, using TMP pos tags at fixed pixel columns. It then resizes the plate and
 * anchors it.
 */
using System.Text;
using GlobalBehaviours.Debugging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
  /// <summary>
  /// A standing readout, for checking the home screen's storytelling without playing a session to
  /// the moment where it matters. It lists every seat with its score, kind and route, and marks
  /// which one the head line came from.
  ///
  /// It is shown while the debug view is visible.
  /// </summary>
  public class HomeStoryLedgerDebug : MonoBehaviour
  {
    /// <summary>
    /// Which edge the readout sits against.
    /// </summary>
    public enum Anchor
    {
      BottomCentre,
      BottomLeft,
      BottomRight,
      TopCentre,
      TopLeft,
      TopRight,
    }

    /// <summary>
    /// Without a director the readout never shows, because SetVisible forces it hidden.
    /// </summary>
    [SerializeField] private HomeStoryDirector _director;
    [Tooltip("Gap from the edges it is anchored to.")]
    [SerializeField] private Vector2 _margin = new Vector2(16f, 16f);
    [Tooltip(
      "Below the assistant widget, which sits at 22001, and above the home screen, which is on the " +
      "default canvas at 0. Anything in that range puts the readout over the panels it reports on " +
      "and under the widget it must not cover.")]
    [SerializeField] private int _sortingOrder = 20000;
    [Tooltip(
      "Which edge to sit against. Bottom centre by default: the assistant owns the lower left of " +
      "this screen and the program column the right, so the middle is the one strip that covers " +
      "nothing.")]
    [SerializeField] private Anchor _anchor = Anchor.BottomCentre;
    [SerializeField] private float _width = 560f;
    [SerializeField] private float _fontSize = 13f;

    /// <summary>
    /// Pixel sizes for rows, padding and the pos-tag columns; the columns count from the label's
    /// left edge, which sits Inset in from the plate.
    /// </summary>
    private const float RowHeight = 17f;
    private const float Inset = 10f;
    private const float ScoreColumn = 84f;
    private const float KindColumn = 122f;
    private const float NewsColumn = 186f;
    private const float SentenceColumn = 222f;

    private const string WinnerColour = "#FFC24A";
    private const string InkColour = "#E8EEF8";
    private const string DimColour = "#8595AD";
    private const string NewsColour = "#8FE0AE";
    private const string SilentColour = "#FF8A6B";
    private const string SentenceColour = "#B8C5D8";

    private Canvas _canvas;
    private TextMeshProUGUI _label;
    private DebugHelper _helper;
    private bool _visible;
    private readonly StringBuilder _text = new StringBuilder();

    /// <summary>
    /// May be null, in which case the readout stays hidden and nothing is subscribed.
    /// </summary>
    private static DebugHelper DebugHelperOrNull =>
      Object.FindAnyObjectByType<DebugHelper>();

    private void OnEnable()
    {
      _helper = DebugHelperOrNull;
      if (_helper != null) _helper.OnDebugVisibleChanged += SetVisible;

      // The event only reports later changes, so the state at enable time is applied here.
      SetVisible(_helper != null && _helper.DebugVisible);
    }

    private void OnDisable()
    {
      if (_helper != null) _helper.OnDebugVisibleChanged -= SetVisible;
      SetVisible(false);
    }

    private void SetVisible(bool visible)
    {
      _visible = visible && _director != null;

      if (!_visible)
      {
        if (_canvas != null) _canvas.gameObject.SetActive(false);
        return;
      }

      // Built once, on the first show; later toggles only activate or deactivate the same canvas.
      if (_canvas == null) Build();

      _canvas.gameObject.SetActive(true);
    }

    private void Update()
    {
      if (!_visible) return;

      // Reapplied every frame so that editing the inspector value takes effect while running.
      _canvas.sortingOrder = _sortingOrder;
      Draw();
    }

    private void Draw()
    {
      var views = _director.TileViews;
      // With no views, the label keeps whatever it showed last.
      if (views == null) return;

      _text.Clear();
      _text.Append($"<color={DimColour}><size={_fontSize - 3f}>home stories · alt+F7</size></color>\n");

      foreach (var view in views)
      {
        if (view != null) AppendRow(view);
      }

      _label.text = _text.ToString();

      // Child 0 is the plate, the only direct child Build gives the canvas.
      var rect = (RectTransform)_canvas.transform.GetChild(0);
      // Height covers the header plus one row per list entry, plus padding on both sides; four
      // views give 5 * 17 + 20 = 105 pixels.
      rect.sizeDelta = new Vector2(_width, (views.Count + 1) * RowHeight + Inset * 2f);

      Place(rect);
    }

    private void AppendRow(HomeScreenTileView view)
    {
      var story = view.CurrentStory;
      // Matched by reference against the director's winner, so only that exact story instance gets
      // the marker.
      var isWinner = story != null && story == _director.Winner;
      var nameColour = isWinner ? WinnerColour : InkColour;

      _text.Append($"<color={nameColour}>{(isWinner ? "▶ " : "   ")}{view.Panel}</color>");

      if (story == null)
      {
        // Silence is shown as a fault only once a round has finished; before that it just means no
        // answer has been asked for yet.
        var answered = _director.RoundsFinished > 0;
        _text.Append(
          $"<pos={ScoreColumn}px><color={(answered ? SilentColour : DimColour)}>" +
          (answered ? "SILENT - answered nothing" : "nothing said yet") +
          "</color>\n");
        return;
      }

      _text.Append(
        $"<pos={ScoreColumn}px><color={nameColour}>{story.Score}</color>" +
        $"<pos={KindColumn}px><color={DimColour}>{story.Kind}</color>");

      if (story.IsNews)
        _text.Append($"<pos={NewsColumn}px><color={NewsColour}>NEW</color>");

      var sentence = PanelStoryText.Format(story);
      // The route is appended only when the story leads somewhere other than its own panel.
      if (!story.Route.IsPanelItself) sentence += $"   → {story.Route}";

      _text.Append(
        $"<pos={SentenceColumn}px>" +
        $"<color={(isWinner ? WinnerColour : SentenceColour)}>{sentence}</color>\n");
    }

    private void Place(RectTransform rect)
    {
      var top = _anchor == Anchor.TopCentre || _anchor == Anchor.TopLeft || _anchor == Anchor.TopRight;

      // Left anchors map to 0, right anchors to 1, and both centre anchors to 0.5.
      var x = _anchor switch
      {
        Anchor.BottomLeft or Anchor.TopLeft => 0f,
        Anchor.BottomRight or Anchor.TopRight => 1f,
        _ => 0.5f,
      };

      var y = top ? 1f : 0f;

      rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(x, y);

      // The margin pushes the plate inward from its corner; TopRight with (16, 16) gives (-16,
      // -16), and a centred anchor gets no horizontal offset.
      rect.anchoredPosition = new Vector2(
        x == 0f ? _margin.x : x == 1f ? -_margin.x : 0f,
        top ? -_margin.y : _margin.y);
    }

    private void Build()
    {
      var canvasGameObject = new GameObject(
        "HomeStoryLedger (debug)", typeof(Canvas), typeof(CanvasScaler));

      _canvas = canvasGameObject.GetComponent<Canvas>();
      _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
      _canvas.sortingOrder = _sortingOrder;

      // Constant pixel size keeps the fixed pixel columns and row heights true regardless of
      // screen resolution.
      canvasGameObject.GetComponent<CanvasScaler>().uiScaleMode =
        CanvasScaler.ScaleMode.ConstantPixelSize;

      var plate = new GameObject("Plate", typeof(Image));
      plate.transform.SetParent(canvasGameObject.transform, false);
      plate.GetComponent<Image>().color = new Color(0.03f, 0.05f, 0.11f, 0.88f);

      var textGameObject = new GameObject("Rows", typeof(TextMeshProUGUI));
      textGameObject.transform.SetParent(plate.transform, false);

      _label = textGameObject.GetComponent<TextMeshProUGUI>();
      _label.fontSize = _fontSize;
      _label.richText = true;
      _label.alignment = TextAlignmentOptions.TopLeft;
      _label.color = Color.white;
      _label.raycastTarget = false;

      var rect = (RectTransform)textGameObject.transform;
      rect.anchorMin = Vector2.zero;
      rect.anchorMax = Vector2.one;
      // The label fills the plate minus Inset on every side.
      rect.offsetMin = new Vector2(Inset, Inset);
      rect.offsetMax = new Vector2(-Inset, -Inset);
    }

    private void OnDestroy()
    {
      // The canvas is a root object of its own, not a child of this one, so it has to be destroyed
      // explicitly.
      if (_canvas != null) Destroy(_canvas.gameObject);
    }
  }
}
