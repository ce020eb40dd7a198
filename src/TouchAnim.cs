/*
 * Highlights the object while it is selected by tinting its instance materials green, or red when
 * a Disassemble component says it can't be dragged, and pulses that channel every frame.
 * Deselecting copies each color back from the shared materials captured at Start and restores the
 * saved lightmap index. With highlightOnSelect false, only the selected flag changes.
 */
using UnityEngine;

public class TouchAnim : MonoBehaviour {

    int oldLightmap;
    Material[] oldMaterials = new Material[0];
    Material[] newMaterials = new Material[0];
    public bool highlightOnSelect = true;
    int dir = 0;
    public string mainColor = "_Color";
    bool isSelected = false;
    Color selectedColor;

    void Start () {
        	oldMaterials = GetComponent<Renderer>().sharedMaterials;
	}

    public bool GetSelected() {
        return isSelected;
    }

    /// <summary>
    /// When selected, the highlight is removed, the swap is redone while unselected, and the
    /// highlight is reapplied, so the new material also gets tinted and has the right color to
    /// restore.
    /// </summary>
    public void RefreshMaterials(int materialIndex, Material mat) {
		oldMaterials[materialIndex] = mat;
		if(isSelected) {
			OnDeselected();
			RefreshMaterials(materialIndex, mat);
			OnSelected();
			return;
		}
		
        
        Material[] materials = GetComponent<Renderer>().materials;
		materials[materialIndex] = mat;
		GetComponent<Renderer>().materials = materials;
    }
    
    public void OnSelected() {
		if(!isSelected) {
            isSelected = true;
			
			if(!highlightOnSelect) return;
			
			newMaterials = GetComponent<Renderer>().materials;
            oldLightmap = GetComponent<Renderer>().lightmapIndex;
            
            Disassemble disassemble = GetComponent<Disassemble>();

            for(int i = 0; i < oldMaterials.Length; i++) {
                if(!disassemble || (disassemble 
                    && disassemble.CanDrag()
                    )) {
                    selectedColor = Color.green;
                } else {
                    selectedColor = Color.red;
                }
                newMaterials[i].SetColor(mainColor, selectedColor);
            }
            
            // -1 takes the renderer off its lightmap while highlighted; OnDeselected puts back the
            // index saved above.
            GetComponent<Renderer>().lightmapIndex = -1;
            dir = -1;
		}
    }

    public void OnDeselected() {
        if(isSelected) {
			isSelected = false;
			if(!highlightOnSelect) return;
			
            for(int i = 0; i < oldMaterials.Length; i++) {
                GetComponent<Renderer>().materials[i].SetColor(mainColor, oldMaterials[i].GetColor(mainColor));
            }

            GetComponent<Renderer>().lightmapIndex = oldLightmap;
		}
    }

	protected void Update() {
        if (isSelected && highlightOnSelect) {
            foreach(Material newMaterial in newMaterials) {
                Color color = newMaterial.GetColor(mainColor);
                // The tinted channel moves 0.7 per second: starting at 1 and falling, it drops
                // below 0.25 after about 1.1 s, then rises until it passes 0.8. dir is shared by
                // all materials.
                float gOrr = (selectedColor == Color.green ? color.g : color.r);
                if (gOrr < 0.25) 
                    dir = 1;
                else if (gOrr > 0.8)
                    dir = -1;

                if(selectedColor == Color.green)
                    color.g = color.g + dir * Time.deltaTime * 0.7f;
                else
                    color.r = color.r + dir * Time.deltaTime * 0.7f;
                newMaterial.SetColor(mainColor, color);
            }
		}
	}
}
