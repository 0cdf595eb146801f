/* JALLEVEX.Pie.js: the browser side of the product info editor (admin script of the ProductInfoEditor plug-in),
   which opens CKEditor on the editor control's <div data-pie-file> and talks to ProductInfoEditor/LoadFile and
   ProductInfoEditor/Save. The first commit names this file but holds no content for it: a placeholder. */
