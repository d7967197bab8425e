/*
 * Sizes the cells of a Unity grid layout so that a chosen number of columns fills the width of the
 * object's RectTransform, with each cell's height taken from the aspect ratio of _textureSize.
 * CalculateCellSize has to be called before layout runs. It stores the column count as the grid's
 * fixed constraint count, sets cellSize, and copies the result into the static s_CellSize, which
 * keeps the values from the most recent call on any instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.DinoHatchery
{
    public class AutoResizeGridLayoutGroup : GridLayoutGroup
    {
        public int _xCount = 5;
        public int _yCount = 4;
        private RectTransform _rectTransform = null;

        private Vector2 _pLTRatio = Vector2.zero;
        private Vector2 _pRBRatio = Vector2.zero;
        private Vector2 _spacingRatio = Vector2.zero;

        public Vector2 _textureSize = new Vector2(192, 149);
        private const int MIN_COL_COUNT = 5;
        private const int MIN_ROW_COUNT = 4;
        private const int MAX_COL_COUNT = 7;
        private const int MAX_ROW_COUNT = 6;

        public static Vector2 s_CellSize = new Vector2();

        public void CalculateCellSize(int colCnt, int rowCnt)
        {
            if (null == _rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            _xCount = colCnt;
            _yCount = rowCnt;
            constraintCount = _xCount;

            var content_size = new Vector2(_rectTransform.rect.width
                , _rectTransform.rect.height);

            var padding_ltSize = new Vector2(padding.left, padding.top);
            var padding_rbSize = new Vector2(padding.right, padding.bottom);
            // Spacing only goes between cells, so n columns have n - 1 horizontal gaps and n rows
            // have n - 1 vertical gaps.
            var padding_size = padding_ltSize + padding_rbSize + new Vector2(spacing.x * (_xCount - 1)
                , spacing.y * (_yCount - 1));

            var freeSize = content_size - padding_size;

            // The width is divided by the column count clamped to 5..7, not by the real count.
            // Example: width 1000 with no padding or spacing and 3 columns gives a divisor of 5,
            // so cells are 200 wide and 200 * 149 / 192 ≈ 155.2 high.
            var cellFixedCnt = Mathf.Max(MIN_COL_COUNT, Mathf.Min(_xCount, MAX_COL_COUNT));
            var cellWidth = freeSize.x / cellFixedCnt;
            var cellHeight = cellWidth * (_textureSize.y / _textureSize.x);
            var cellSize = new Vector2(cellWidth, cellHeight);

            this.cellSize = cellSize;

            s_CellSize = new Vector2(cellSize.x, cellSize.y);
        }

        public override void SetLayoutVertical()
        {
            base.SetLayoutVertical();
        }
    }
}
