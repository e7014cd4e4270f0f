/*
 * After the attached camera renders, draws one full-screen quad per shader in _stencilViewers,
 * each tinted by the matching _colours entry, through a single temporary material;
 * ExecuteInEditMode makes it run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StencilViewer : MonoBehaviour
{
	public Shader[] _stencilViewers;
	public Color[]  _colours;

	// Start is called before the first frame update
	void Start()
    {
        
    }

	void OnPostRender()
	{
		// _colours needs at least as many entries as _stencilViewers, because index i is read from
		// both.
		Material m = new Material(this._stencilViewers[0]);
			
		m.SetColor("_Color", this._colours[0]);
		GL.PushMatrix();
		// LoadOrtho maps the quad's 0 to 1 vertices onto the whole viewport.
		GL.LoadOrtho();
		for (int i = 0; i < this._stencilViewers.Length; i++)
		{
			m.shader = _stencilViewers[i];
			m.SetColor("_Color", this._colours[i]);
			m.SetPass(0);
			GL.Begin(GL.QUADS);
			GL.TexCoord2(0, 0);
			GL.Vertex3(0, 0, 0);
			GL.TexCoord2(0, 1);
			GL.Vertex3(0, 1, 0);
			GL.TexCoord2(1, 1);
			GL.Vertex3(1, 1, 0);
			GL.TexCoord2(1, 0);
			GL.Vertex3(1, 0, 0);
			GL.End();
		}
		GL.PopMatrix();
		// The material is created and destroyed on every render, so none outlives the call.
		DestroyImmediate(m);
	}

}
