// Stand-in for SharePoint's page script SP.UI.ModalDialog, which the web part's detail links and
// popups call: shows the dialog's html, or its url in a frame, over the page, with its title and a
// close control.
var SP = SP || {};
SP.UI = SP.UI || {};
SP.UI.$create_DialogOptions = function () { return {}; };
SP.UI.ModalDialog = {
  showModalDialog: function (options) {
    var overlay = document.createElement('div');
    overlay.style.cssText = 'position:fixed;top:0;left:0;right:0;bottom:0;background:rgba(0,0,0,0.4);z-index:1000';
    var dialog = document.createElement('div');
    dialog.className = 'ms-dlgContent';
    dialog.style.cssText = 'position:absolute;top:10%;left:50%;transform:translateX(-50%);background:#fff;color:#000;padding:12px;max-width:90%';
    var title = document.createElement('h2');
    title.textContent = options.title || '';
    var close = document.createElement('a');
    close.href = '#';
    close.title = 'Close';
    close.textContent = '\u00d7';
    close.style.cssText = 'float:right;margin-left:24px;text-decoration:none';
    close.onclick = function () { document.body.removeChild(overlay); return false; };
    title.appendChild(close);
    dialog.appendChild(title);
    if (options.html) {
      dialog.appendChild(options.html);
    } else {
      var frame = document.createElement('iframe');
      frame.src = options.url;
      frame.style.cssText = 'width:640px;max-width:100%;height:420px;border:0';
      dialog.appendChild(frame);
    }
    overlay.appendChild(dialog);
    document.body.appendChild(overlay);
  }
};
