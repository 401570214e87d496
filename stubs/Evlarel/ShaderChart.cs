// Stand-in for Evlarel.ShaderChart (a line-chart renderer into a material), written from its callers: keeps the data, draws nothing.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Evlarel
{
    public class ShaderChart : MonoBehaviour
    {
        public enum LineType
        {
            Segments
        }

        public Material m_Material;
        public List<Vector2> m_Positions = new List<Vector2>();
        public LineType m_LineType;
        public bool m_UseTransparency;
        public int m_XRes;
        public int m_YRes;
        public float m_TextDeltaX;
        public float m_TextDeltaY;
        public float m_RotX;
        public RectTransform m_RenderingZone;

        public float m_XMin, m_XMax, m_YMin, m_YMax;
        public int m_XDivisions, m_YDivisions;
        public List<string> m_XCaptions = new List<string>();
        public List<string> m_YCaptions = new List<string>();
        public Texture2D m_Texture;

        public void SetAmplitud(float xMin, float xMax, float yMin, float yMax, int xDivisions, int yDivisions)
        {
            m_XMin = xMin;
            m_XMax = xMax;
            m_YMin = yMin;
            m_YMax = yMax;
            m_XDivisions = xDivisions;
            m_YDivisions = yDivisions;
        }

        // One caption per division mark: distances with one decimal, altitudes as whole numbers.
        public void DrawCaptions()
        {
            m_XCaptions.Clear();
            m_YCaptions.Clear();
            for (int i = 0; i <= m_XDivisions; i++)
            {
                m_XCaptions.Add((m_XMin + (m_XMax - m_XMin) * i / m_XDivisions).ToString("0.#", CultureInfo.InvariantCulture));
            }
            for (int i = 0; i <= m_YDivisions; i++)
            {
                m_YCaptions.Add((m_YMin + (m_YMax - m_YMin) * i / m_YDivisions).ToString("0", CultureInfo.InvariantCulture));
            }
        }

        public void CreateTexture()
        {
            m_Texture = new Texture2D(m_XRes, m_YRes);
        }
    }
}
