// stand-in for BlazorDownloadFile: saves the bytes handed over by .NET as a file in the browser.
export function downloadFile(fileName, bytes, contentType) {
    const url = URL.createObjectURL(new Blob([bytes], { type: contentType }));
    const link = document.createElement("a");
    link.href = url;
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    URL.revokeObjectURL(url);
}
