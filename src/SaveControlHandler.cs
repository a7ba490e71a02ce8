/*
 * UI item that shows one of two icons depending on whether SaveHandler.Module has unsaved changes.
 * The icons and last seen state are static, so all instances share them, and the icons are looked
 * up once by name among ancestors.
 */
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.UI;

public class SaveControlHandler : UIItem
{
    private static bool dirty = false;
    private static GameObject dirtyImg; 
    private static GameObject cleanImg;

    protected override void Awake()
    {
        base.Awake();
        // The lookup runs only while nothing is cached yet.
        if(dirtyImg == null)
        {
            dirtyImg = this.GetComponentInAnchestorsByName<Image>("img_DirtyIcon").gameObject;
        }
        if(cleanImg == null)
        {
            cleanImg = this.GetComponentInAnchestorsByName<Image>("img_CleanIcon").gameObject;
        }
        SetImages();
    }

    // Update is called once per frame
    private void Update()
    {
        // Images are switched only when the dirty state changes.
        if(dirty == SaveHandler.Module.IsDirty)
        {
            return;
        }
        dirty = SaveHandler.Module.IsDirty;
        SetImages();
   }

    private void SetImages()
    {
        dirtyImg.SetActive(dirty);
        cleanImg.SetActive(!dirty);

    }
}
