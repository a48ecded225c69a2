// Browser functions that the shared components call through IJSRuntime.

// MyUploadImage: opens the hidden file input.
window.triggerFileInput = function (element) {
    element.click();
};

// The web start's picture capture: answers true when the next file chooser closes without a file,
// false when a file is chosen.
window.fileChooserCancelled = () => new Promise(resolve => {
    const closed = e => {
        if (e.target.type !== 'file') return;
        document.removeEventListener('cancel', closed, true);
        document.removeEventListener('change', closed, true);
        resolve(e.type === 'cancel');
    };
    document.addEventListener('cancel', closed, true);
    document.addEventListener('change', closed, true);
});

// MyExcelExporter: makes a file from base64 content and answers an address the browser can open.
window.generatefile = function (filename, base64, mime) {
    const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
    return URL.createObjectURL(new File([bytes], filename, { type: mime }));
};

// MyPrintButton: prints the element with that id alone.
window.printCurrentTable = function (id) {
    const element = document.getElementById(id);
    if (!element) return;
    const styles = Array.from(document.querySelectorAll('link[rel="stylesheet"], style')).map(s => s.outerHTML).join('');
    const win = window.open('', '_blank');
    win.document.write(`<html><head><base href="${document.baseURI}"><title>${document.title}</title>${styles}</head><body>${element.outerHTML}</body></html>`);
    win.document.close();
    win.onload = () => { win.print(); };
};

// MyCaptureButoon: draws the element with that id as a PNG, leaving out the elements whose id is
// ignoredId, and answers an address the browser can open (html2canvas is loaded by the start).
window.captureelement = async function (id, ignoredId, filename) {
    const element = document.getElementById(id);
    if (!element) return "";
    // The element's own shadow is dropped from the copy: html2canvas paints it as a grey fill.
    const canvas = await html2canvas(element, {
        ignoreElements: e => e.id === ignoredId,
        onclone: doc => { doc.getElementById(id).style.boxShadow = 'none'; }
    });
    const blob = await new Promise(resolve => canvas.toBlob(resolve, 'image/png'));
    return URL.createObjectURL(new File([blob], filename, { type: 'image/png' }));
};
