/* Matinfo plug-in script (bundled by MatinfoPlugin.GetScriptParts). The first commit names this file but holds
   no content for it; the plug-in's pages get their data from /matinfo/{gtin} and the <z:matinfo> tag. */
