/*
 * Fills a grid with x*y copies of an image as square cells sized so the larger dimension fits in
 * 250 units, capped at 150. Rows are fixed when y is larger; otherwise columns are fixed.
 */
using UnityEngine;
using UnityEngine.UI;
using Data;

public class ModuleInfoGrid : MonoBehaviour
{
    [SerializeField]
    private Image m_image;
    [SerializeField]
    private GridLayoutGroup m_grid;
    [SerializeField]
    private RectTransform m_transform;

    public void SetSize(int x, int y)
    {
        int size = 0;
        if(x<y)
        {
            // 250/y is integer division, so for example y = 3 gives 83, and y = 1 gives 250, which
            // the cap lowers to 150.
            size = Mathf.FloorToInt(250/y);
            size = Mathf.Min( 150, size);
            m_grid.cellSize = new Vector2(size, size);
            m_grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            m_grid.constraintCount = y;
        } else {
            size = Mathf.FloorToInt(250/x);
            size = Mathf.Min( 150, size);
            m_grid.cellSize = new Vector2(size, size);
            m_grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            m_grid.constraintCount = x;
        }
        for (int i = 0; i < x*y; i++)
        {
            Image image = Instantiate(m_image);
            // SetParent keeps the world transform by default, so the scale is reset to 1
            // afterwards.
            image.rectTransform.SetParent(m_transform);
            image.rectTransform.localScale = new Vector3(1f, 1f, 1f);
            image.rectTransform.sizeDelta = new Vector2(size, size);
        }
    }
}
