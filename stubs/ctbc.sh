#!/usr/bin/env bash
# Stand-in layout of the bank bridge's folder, made in the current folder. On Linux each of
# JaltaLioClass's Windows paths is one file name here: the folder 'C:\vPOSR\CTBC\' (where the
# bridge runs and ECR.DAT goes), and the names 'C:\vPOSR\CTBC\IN.DAT', '...OUT.DAT' and
# '...ECRApi_CTCB_1.1.exe', linked into that folder and to the bridge stand-in beside this script.
# The app deletes OUT.DAT before each run, so the folder's OUT.DAT links to that name, not back.
set -e
dir='C:\vPOSR\CTBC\'
mkdir -p "$dir"
ln -sfn "$dir/IN.DAT" "${dir}IN.DAT"
rm -f "${dir}OUT.DAT"
ln -sfn "$PWD/${dir}OUT.DAT" "$dir/OUT.DAT"
ln -sfn "$(cd "$(dirname "$0")" && pwd)/ECRApi_CTCB_1.1.exe" "${dir}ECRApi_CTCB_1.1.exe"
